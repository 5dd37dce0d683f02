/*
 * Finds the InLobbyConfig plugin at runtime and drives it only through reflection over its loaded
 * assembly, so this mod never links against it. Find gives a panel bound to that assembly, or null
 * when the plugin is absent; ListedNames and Add then resolve InLobbyConfig types by full name
 * through the shared Type helper. Add builds one catalog entry, turns each LobbyRow into a typed
 * field whose getter and setter close over the BepInEx config entry, and hands back every row no
 * field kind fits.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;

namespace ShareSuiteOptions
{
    /// <summary>
    /// One configuration entry as it appears in the lobby: the name shown and the tooltip explaining it.
    /// </summary>
    internal readonly struct LobbyRow
    {
        public ConfigEntryBase Entry { get; }
        public string Name { get; }
        public string Tooltip { get; }

        public LobbyRow(ConfigEntryBase entry, string name, string tooltip)
        {
            Entry = entry;
            Name = name;
            Tooltip = tooltip;
        }
    }

    /// <summary>
    /// Registers these settings with InLobbyConfig.
    /// </summary>
    /// <remarks>
    /// Talks to it through reflection rather than referencing its assembly.
    /// </remarks>
    internal sealed class LobbyPanel
    {
        /// <summary>
        /// Type names are built by joining these prefixes, so each joined name must match an
        /// InLobbyConfig type's full name exactly or Type throws.
        /// </summary>
        private const string Root = "InLobbyConfig.";
        private const string Fields = Root + "Fields.";

        /// <summary>
        /// Set once by Find; every later type lookup goes through this assembly.
        /// </summary>
        private readonly Assembly assembly;

        private LobbyPanel(Assembly assembly)
        {
            this.assembly = assembly;
        }

        /// <summary>
        /// Null when InLobbyConfig is not installed.
        /// </summary>
        public static LobbyPanel Find()
        {
            // A plugin that is registered but has no live Instance counts as absent, so callers
            // get null rather than a panel with no assembly.
            if (!Chainloader.PluginInfos.TryGetValue(ShareSuiteRows.InLobbyConfigGuid, out PluginInfo info) || info.Instance == null)
            {
                return null;
            }

            return new LobbyPanel(info.Instance.GetType().Assembly);
        }

        public List<string> ListedNames()
        {
            Type entryType = Type(Root + "ModConfigEntry");
            // The catalog list is read from a static property, so this reflects whatever entries
            // are registered at the moment of the call.
            IEnumerable entries = (IEnumerable)Type(Root + "ModConfigCatalog")
                .GetProperty("ReadonlyList", BindingFlags.Public | BindingFlags.Static).GetValue(null);
            PropertyInfo name = entryType.GetProperty("DisplayName");

            // A DisplayName that is not a string comes back as null in the list.
            return entries.Cast<object>().Select(e => name.GetValue(e) as string).ToList();
        }

        /// <param name="sections">
        /// Section names, each with the rows to show, in order. Empty sections are skipped.
        /// </param>
        /// <returns>
        /// Rows that could not be turned into an InLobbyConfig field.
        /// </returns>
        public List<LobbyRow> Add(string displayName, IEnumerable<KeyValuePair<string, List<LobbyRow>>> sections)
        {
            Type entryType = Type(Root + "ModConfigEntry");
            Type fieldType = Type(Fields + "IConfigField");

            object entry = Activator.CreateInstance(entryType);
            entryType.GetProperty("DisplayName").SetValue(entry, displayName);

            // The new entry's SectionFields dictionary is filled here, before the entry is
            // registered at the end of Add.
            IDictionary lists = (IDictionary)entryType.GetProperty("SectionFields").GetValue(entry);

            var leftOut = new List<LobbyRow>();
            foreach (KeyValuePair<string, List<LobbyRow>> section in sections)
            {
                // Built as a list of InLobbyConfig's IConfigField type, which this code cannot
                // name at compile time.
                IList fields = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(fieldType));

                foreach (LobbyRow row in section.Value)
                {
                    object item = Field(row);

                    if (item == null)
                    {
                        leftOut.Add(row);
                    }
                    else
                    {
                        fields.Add(item);
                    }
                }

                if (fields.Count > 0)
                {
                    // Sections with no fields are left out; a repeated section key replaces the
                    // earlier section's list.
                    lists[section.Key] = fields;
                }
            }

            // The entry is registered even when every row was unsupported and it holds no
            // sections.
            Type(Root + "ModConfigCatalog").GetMethod("Add", BindingFlags.Public | BindingFlags.Static).Invoke(null, new[] { entry });
            return leftOut;
        }

        /// <summary>
        /// Supports bool, int, float, string and enum entries; anything else gives null.
        /// </summary>
        private object Field(LobbyRow row)
        {
            ConfigEntryBase entry = row.Entry;
            string name = row.Name;
            string tooltip = row.Tooltip;

            // The four exact types are tested before the enum fallback. For example, a
            // ConfigEntry<int> gets an IntConfigField, while a ConfigEntry<double> matches nothing
            // and yields null.
            if (entry is ConfigEntry<bool> toggle)
            {
                return New("BooleanConfigField", new[] { typeof(string), typeof(string), typeof(Func<bool>), typeof(Action<bool>) },
                    name, tooltip, (Func<bool>)(() => toggle.Value), (Action<bool>)(v => toggle.Value = v));
            }
            if (entry is ConfigEntry<int> whole)
            {
                // The second delegate slot and both trailing int? arguments are passed as null;
                // the setter goes in the third slot.
                return New("IntConfigField", new[] { typeof(string), typeof(string), typeof(Func<int>), typeof(Action<int>), typeof(Action<int>), typeof(int?), typeof(int?) },
                    name, tooltip, (Func<int>)(() => whole.Value), null, (Action<int>)(v => whole.Value = v), null, null);
            }
            if (entry is ConfigEntry<float> number)
            {
                return New("FloatConfigField", new[] { typeof(string), typeof(string), typeof(Func<float>), typeof(Action<float>), typeof(Action<float>), typeof(float?), typeof(float?) },
                    name, tooltip, (Func<float>)(() => number.Value), null, (Action<float>)(v => number.Value = v), null, null);
            }
            if (entry is ConfigEntry<string> text)
            {
                return New("StringConfigField", new[] { typeof(string), typeof(string), typeof(Func<string>), typeof(Action<string>), typeof(Action<string>) },
                    name, tooltip, (Func<string>)(() => text.Value), null, (Action<string>)(v => text.Value = v));
            }
            if (entry.SettingType.IsEnum)
            {
                // Enum values pass through BoxedValue, so one closure over the untyped entry
                // serves every enum type.
                return New("EnumConfigField", new[] { typeof(Type), typeof(string), typeof(string), typeof(Func<Enum>), typeof(Action<Enum>) },
                    entry.SettingType, name, tooltip,
                    (Func<Enum>)(() => (Enum)entry.BoxedValue), (Action<Enum>)(v => entry.BoxedValue = v));
            }

            return null;
        }

        private object New(string typeName, Type[] parameters, params object[] arguments)
        {
            // GetConstructor matches the parameter types exactly, so any signature change in
            // InLobbyConfig surfaces as a MissingMethodException naming the type.
            return (Type(Fields + typeName).GetConstructor(parameters) ?? throw new MissingMethodException(Fields + typeName, ".ctor")).Invoke(arguments);
        }

        private Type Type(string name)
        {
            // Throws rather than returning null, so a missing InLobbyConfig type stops ListedNames
            // or Add at once.
            return assembly.GetType(name) ?? throw new TypeLoadException("InLobbyConfig has no type " + name);
        }
    }
}
