/*
 * Stand-in for the InLobbyConfig plug-in: a catalog of lobby panel entries, each with its fields by
 * section, for the host to show. Mods add to it by reflection, so names and signatures matter.
 */
using System.Collections.Generic;
using BepInEx;
using InLobbyConfig.Fields;

namespace InLobbyConfig
{
    [BepInPlugin("com.KingEnderBrine.InLobbyConfig", "InLobbyConfig", "1.0.0")]
    public class InLobbyConfigPlugin : BaseUnityPlugin
    {
    }

    public class ModConfigEntry
    {
        public string DisplayName { get; set; }
        /// <summary>In the order the sections were added.</summary>
        public Dictionary<string, IEnumerable<IConfigField>> SectionFields { get; } = new Dictionary<string, IEnumerable<IConfigField>>();
    }

    public static class ModConfigCatalog
    {
        static readonly List<ModConfigEntry> entries = new List<ModConfigEntry>();

        public static IReadOnlyList<ModConfigEntry> ReadonlyList => entries;

        public static void Add(ModConfigEntry entry) => entries.Add(entry);

        /// <summary>For the host: empties the catalog.</summary>
        public static void Clear() => entries.Clear();
    }
}
