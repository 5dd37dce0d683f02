/*
 * Stand-in for InLobbyConfig's fields: each shows its name (the tooltip isn't kept), reads its
 * value through its getter and, when the lobby sets it, writes through its change callbacks.
 */
using System;

namespace InLobbyConfig.Fields
{
    public interface IConfigField
    {
        string DisplayName { get; }
        object Value { get; }
        /// <summary>What the lobby does when a player enters a value.</summary>
        void SetValue(object value);
    }

    public abstract class ConfigField<T> : IConfigField
    {
        readonly Func<T> valueAccessor;
        readonly Action<T> onValueChanged;

        protected ConfigField(string displayName, Func<T> valueAccessor, Action<T> onValueChanged)
        {
            DisplayName = displayName;
            this.valueAccessor = valueAccessor;
            this.onValueChanged = onValueChanged;
        }

        public string DisplayName { get; }
        public object Value => valueAccessor();
        public void SetValue(object value) => onValueChanged((T)value);
    }

    public class BooleanConfigField : ConfigField<bool>
    {
        public BooleanConfigField(string displayName, string tooltip, Func<bool> valueAccessor, Action<bool> onValueChanged)
            : base(displayName, valueAccessor, onValueChanged) { }
    }

    /// <summary>A typed value goes to onValueChanged, then to onEndEdit; the limits aren't enforced here.</summary>
    public class IntConfigField : ConfigField<int>
    {
        public IntConfigField(string displayName, string tooltip, Func<int> valueAccessor, Action<int> onValueChanged, Action<int> onEndEdit, int? minimum, int? maximum)
            : base(displayName, valueAccessor, v => { onValueChanged?.Invoke(v); onEndEdit?.Invoke(v); }) { }
    }

    /// <summary>A typed value goes to onValueChanged, then to onEndEdit; the limits aren't enforced here.</summary>
    public class FloatConfigField : ConfigField<float>
    {
        public FloatConfigField(string displayName, string tooltip, Func<float> valueAccessor, Action<float> onValueChanged, Action<float> onEndEdit, float? minimum, float? maximum)
            : base(displayName, valueAccessor, v => { onValueChanged?.Invoke(v); onEndEdit?.Invoke(v); }) { }
    }

    public class StringConfigField : ConfigField<string>
    {
        public StringConfigField(string displayName, string tooltip, Func<string> valueAccessor, Action<string> onValueChanged, Action<string> onEndEdit)
            : base(displayName, valueAccessor, v => { onValueChanged?.Invoke(v); onEndEdit?.Invoke(v); }) { }
    }

    public class EnumConfigField : ConfigField<Enum>
    {
        public EnumConfigField(Type enumType, string displayName, string tooltip, Func<Enum> valueAccessor, Action<Enum> onValueChanged)
            : base(displayName, valueAccessor, onValueChanged) { }
    }
}
