/*
 * Stand-in for Risk of Options' rows and their configs: each row holds its config entry and its
 * config; a row with no name shows its entry's key.
 */
using System;
using BepInEx.Configuration;
using RiskOfOptions.OptionConfigs;

namespace RiskOfOptions.Options
{
    public abstract class BaseOption
    {
        protected BaseOption(ConfigEntryBase entry, BaseOptionConfig config)
        {
            Entry = entry;
            Config = config;
        }

        public ConfigEntryBase Entry { get; }
        public BaseOptionConfig Config { get; }
        public string Name => string.IsNullOrEmpty(Config.name) ? Entry.Definition.Key : Config.name;
    }

    public class CheckBoxOption : BaseOption
    {
        public CheckBoxOption(ConfigEntry<bool> configEntry) : this(configEntry, new CheckBoxConfig()) { }
        public CheckBoxOption(ConfigEntry<bool> configEntry, CheckBoxConfig config) : base(configEntry, config) { }
    }

    /// <summary>Lists the values of its entry's enum.</summary>
    public class ChoiceOption : BaseOption
    {
        public ChoiceOption(ConfigEntryBase configEntry, ChoiceConfig config) : base(configEntry, config) { }
    }

    public class IntFieldOption : BaseOption
    {
        public IntFieldOption(ConfigEntry<int> configEntry, IntFieldConfig config) : base(configEntry, config) { }
    }

    public class FloatFieldOption : BaseOption
    {
        public FloatFieldOption(ConfigEntry<float> configEntry, FloatFieldConfig config) : base(configEntry, config) { }
    }

    public class StringInputFieldOption : BaseOption
    {
        public StringInputFieldOption(ConfigEntry<string> configEntry, InputFieldConfig config) : base(configEntry, config) { }
    }
}

namespace RiskOfOptions.OptionConfigs
{
    public class BaseOptionConfig
    {
        public string name = "";
        public string description = "";
    }

    public class CheckBoxConfig : BaseOptionConfig
    {
        /// <summary>While it answers true, the row can't be changed.</summary>
        public Func<bool> checkIfDisabled;
    }

    public class ChoiceConfig : BaseOptionConfig { }

    public class IntFieldConfig : BaseOptionConfig { }

    public class FloatFieldConfig : BaseOptionConfig { }

    public class InputFieldConfig : BaseOptionConfig
    {
        public enum SubmitEnum
        {
            OnExitOrSubmit
        }

        public SubmitEnum submitOn;
    }
}
