/*
 * Stand-in for Risk of Options, the game's mod settings menu: each mod's page, by GUID, keeps its
 * name, description, icon and options in the order they were added, for the host to show.
 */
using System.Collections.Generic;
using RiskOfOptions.Options;
using UnityEngine;

namespace RiskOfOptions
{
    public static class ModSettingsManager
    {
        public static readonly Dictionary<string, ModPage> Pages = new Dictionary<string, ModPage>();

        public static void AddOption(BaseOption option, string modGuid, string modName) => Page(modGuid, modName).Options.Add(option);

        public static void SetModDescription(string description, string modGuid, string modName) => Page(modGuid, modName).Description = description;

        public static void SetModIcon(Sprite iconSprite, string modGuid, string modName) => Page(modGuid, modName).Icon = iconSprite;

        static ModPage Page(string modGuid, string modName)
        {
            if (!Pages.TryGetValue(modGuid, out var page))
            {
                Pages[modGuid] = page = new ModPage { Name = modName };
            }
            return page;
        }
    }

    public sealed class ModPage
    {
        public string Name;
        public string Description;
        public Sprite Icon;
        public readonly List<BaseOption> Options = new List<BaseOption>();
    }
}
