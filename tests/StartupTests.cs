/*
 * Checks what the plug-in builds when it loads. That covers its own config entries, a Risk Of
 * Options page for ShareSuite's settings and an InLobbyConfig panel. It also checks how the
 * plug-in steps back when ShareSuite brings its own page or panel, or is missing.
 */
using System.IO;
using System.Linq;
using BepInEx;
using BepInEx.Configuration;
using InLobbyConfig;
using RiskOfOptions;
using RiskOfOptions.Options;
using ShareSuite;
using Xunit;

namespace ShareSuiteOptions.Tests
{
    public class StartupTests : HostTest
    {
        /// <summary>
        /// This reuses ShareSuite's GUID and adds a Risk Of Options dependency, which counts as
        /// ShareSuite having its own page.
        /// </summary>
        [BepInPlugin(ShareSuiteGuid, "ShareSuite", "1.0.0")]
        [BepInDependency(ShareSuiteRows.RiskOfOptionsGuid)]
        public class ShareSuiteWithOwnPage : ShareSuitePlugin
        {
        }

        /// <summary>
        /// These follow ShareSuite's binding order: ModEnabled, then the item and equipment toggles
        /// without money, then the sacrifice fix.
        /// </summary>
        static readonly string[] CommandChoices =
            { "All of ShareSuite", "White items shared", "Green items shared", "Red items shared", "Equipment shared", "Sacrifice fix enabled" };

        [Fact]
        public void BindsACommandChoicePerShareSuiteToggleAndTheChatToggles_ReadingTheUsersFile()
        {
            File.WriteAllText(Path.Combine(ConfigFolder, Plugin.Guid + ".cfg"), "[In Command runs]\nRed items shared = Off\n");

            var plugin = LoadAll();

            Assert.Equal(CommandChoices.Select(c => "In Command runs." + c).Concat(new[] { "Chat.Lobby line", "Chat.Run start line" }),
                plugin.Config.Keys.Select(k => k.ToString()));
            // The choice comes from the file written before loading, not from the default.
            Assert.Equal(CommandChoice.Off, plugin.Config[new ConfigDefinition("In Command runs", "Red items shared")].BoxedValue);
            // The chat toggles are saved with their default of true.
            Assert.Contains("Lobby line = true", File.ReadAllText(Path.Combine(ConfigFolder, Plugin.Guid + ".cfg")));
        }

        [Fact]
        public void WithoutShareSuiteLogsTheErrorAndBuildsNothing()
        {
            Load(typeof(InLobbyConfigPlugin));

            // InLobbyConfig is loaded here, yet neither a page nor a panel is built.
            Assert.Contains("[Error: Unofficial ShareSuite Options] ShareSuite isn't loaded; nothing to show or change.", Output.ToString());
            Assert.Empty(ModSettingsManager.Pages);
            Assert.Empty(ModConfigCatalog.ReadonlyList);
        }

        [Fact]
        public void ShareSuitesPageListsItsSettingsByType_SettingsFirstThenCommandThenTheRestThenChat()
        {
            LoadAll();

            var page = ModSettingsManager.Pages[ShareSuiteGuid];
            Assert.Equal("ShareSuite", page.Name);
            Assert.Equal(64, page.Icon.texture.width);
            // The Debug section never appears.
            Assert.Equal(new[] { "Settings", "In Command runs", "Balance", "Chat" },
                page.Options.Select(o => o.Entry.Definition.Section).Distinct());
            // Of the 19 rows, eight are this plug-in's six choices and two chat toggles. The other
            // 11 are ShareSuite's, so two of its 13 settings get no row.
            Assert.Equal(19, page.Options.Count);
            Assert.IsType<CheckBoxOption>(Row(page, "Mod enabled"));
            Assert.IsType<StringInputFieldOption>(Row(page, "Item blacklist"));
            Assert.IsType<IntFieldOption>(Row(page, "Item limit"));
            Assert.IsType<FloatFieldOption>(Row(page, "Money scale"));
            Assert.IsType<ChoiceOption>(page.Options.Single(o => o.Name == "All of ShareSuite"));
        }

        [Fact]
        public void ADoublesFloatFieldAndShareSuitesEntryStayInStep()
        {
            LoadAll();
            // ShareSuite's InterestRate is a double, but its row holds a ConfigEntry<float> that
            // follows it both ways.
            var field = (ConfigEntry<float>)Row(ModSettingsManager.Pages[ShareSuiteGuid], "Interest rate").Entry;
            var setting = ShareSuiteEntry<double>("Balance", "InterestRate");

            field.Value = 0.5f;
            Assert.Equal(0.5, setting.Value);
            setting.Value = 0.125;
            Assert.Equal(0.125f, field.Value);
            Assert.Contains("InterestRate = 0.125", File.ReadAllText(ShareSuiteConfig.ConfigFilePath));
        }

        [Fact]
        public void WhenShareSuiteHasItsOwnPage_OnlyThisPluginsRowsGoOnThisPluginsPage()
        {
            Load(typeof(ShareSuiteWithOwnPage));

            // Only this plug-in's page exists, and it holds only its own rows.
            Assert.Equal(new[] { Plugin.Guid }, ModSettingsManager.Pages.Keys);
            Assert.Equal(CommandChoices.Concat(new[] { "Lobby line", "Run start line" }),
                ModSettingsManager.Pages[Plugin.Guid].Options.Select(o => o.Name));
        }

        [Fact]
        public void TheLobbyPanelHasTheSameRowsInSections_AndAFieldSetsItsEntry()
        {
            var plugin = LoadAll();

            var panel = Assert.Single(ModConfigCatalog.ReadonlyList);
            Assert.Equal("ShareSuite", panel.DisplayName);
            Assert.Equal(new[] { "Settings", "In Command runs", "Balance", "Chat" }, panel.SectionFields.Keys);
            Assert.Equal(CommandChoices, panel.SectionFields["In Command runs"].Select(f => f.DisplayName));

            panel.SectionFields["Settings"].Single(f => f.DisplayName == "Money shared").SetValue(false);
            // The panel's float becomes 0.5 in ShareSuite's double.
            panel.SectionFields["Balance"].Single(f => f.DisplayName == "Interest rate").SetValue(0.5f);
            panel.SectionFields["In Command runs"].First().SetValue(CommandChoice.Off);

            Assert.False(ShareSuiteEntry<bool>("Settings", "MoneyShared").Value);
            Assert.Equal(0.5, ShareSuiteEntry<double>("Balance", "InterestRate").Value);
            Assert.Equal(CommandChoice.Off, plugin.Config[new ConfigDefinition("In Command runs", "All of ShareSuite")].BoxedValue);
        }

        [Fact]
        public void WhenShareSuiteHasItsOwnPanel_OnlyThisPluginsRowsAreAdded()
        {
            // A panel named ShareSuite already in the catalog makes the plug-in add one under its
            // own name.
            ModConfigCatalog.Add(new ModConfigEntry { DisplayName = "ShareSuite" });
            LoadAll();

            var panel = ModConfigCatalog.ReadonlyList.Last();
            Assert.Equal(Plugin.Name, panel.DisplayName);
            Assert.Equal(new[] { "In Command runs", "Chat" }, panel.SectionFields.Keys);
        }

        [Fact]
        public void WithoutInLobbyConfigNoPanelIsAdded()
        {
            Load(typeof(ShareSuitePlugin));

            Assert.Empty(ModConfigCatalog.ReadonlyList);
            // The page is built without InLobbyConfig.
            Assert.Single(ModSettingsManager.Pages);
        }

        /// <summary>
        /// The Command section is skipped because its choices share names with ShareSuite's rows.
        /// </summary>
        static BaseOption Row(ModPage page, string name) =>
            page.Options.Single(o => o.Name == name && o.Entry.Definition.Section != "In Command runs");
    }
}
