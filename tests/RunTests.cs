/*
 * Drives the plug-in through the game's static events as the host: lobby rulebooks, run start and
 * destroy, stage starts, HUDs and half-second frames. The choices file has to be written before
 * LoadAll, because the plug-in reads it when it binds. The tests check ShareSuite's live values,
 * its saved file, whether a checkbox row is disabled, and the chat lines in the captured console.
 */
using System.IO;
using System.Linq;
using RiskOfOptions;
using RiskOfOptions.OptionConfigs;
using RoR2;
using Xunit;
using MonoBehaviour = UnityEngine.MonoBehaviour;

namespace ShareSuiteOptions.Tests
{
    public class RunTests : HostTest
    {
        /// <summary>
        /// The file holds this plug-in's choices as "Row name = Choice" lines under the Command
        /// section.
        /// </summary>
        void WriteChoices(string lines) =>
            File.WriteAllText(Path.Combine(ConfigFolder, Plugin.Guid + ".cfg"), "[In Command runs]\n" + lines);

        /// <summary>
        /// A rulebook holding commandArtifactDef means Artifact of Command is on.
        /// </summary>
        static RuleBook Rules(bool command) => command ? new RuleBook(RoR2Content.Artifacts.commandArtifactDef) : new RuleBook();

        static void SetLobbyRules(bool command) =>
            PreGameController.onPreGameControllerSetRuleBookGlobal?.Invoke(new PreGameController(), Rules(command));

        /// <summary>
        /// Players go into the static list before the run event fires, and they stay there after
        /// DestroyRun until a test clears them.
        /// </summary>
        static void StartRun(int players)
        {
            for (var i = 0; i < players; i++)
            {
                PlayerCharacterMasterController.instances.Add(new PlayerCharacterMasterController());
            }
            RunArtifactManager.instance = new RunArtifactManager(Rules(true));
            Run.instance = new Run();
            Run.onRunStartGlobal?.Invoke(Run.instance);
        }

        /// <summary>
        /// Run.instance is nulled before the destroy event is raised.
        /// </summary>
        static void DestroyRun()
        {
            var run = Run.instance;
            Run.instance = null;
            RunArtifactManager.instance = null;
            Run.onRunDestroyGlobal?.Invoke(run);
        }

        static void Frames(int count)
        {
            for (var i = 0; i < count; i++)
            {
                // Each frame is half a second, so Frames(20) is ten seconds.
                MonoBehaviour.RunFrame(0.5f);
            }
        }

        static bool Shared(string key) => ShareSuiteEntry<bool>("Settings", key).Value;

        static string ShareSuiteFile => File.ReadAllText(ShareSuiteConfig.ConfigFilePath);

        /// <summary>
        /// The checkbox filter picks ShareSuite's own row over the Command choice that shares its
        /// name. Single throws if that row is missing.
        /// </summary>
        static bool DisabledOnThePage(string row) =>
            ModSettingsManager.Pages[ShareSuiteGuid].Options
                .Where(o => o.Name == row && o.Config is CheckBoxConfig)
                .Select(o => ((CheckBoxConfig)o.Config).checkIfDisabled()).Single();

        string ChatLines => string.Join("\n", Output.ToString().Split('\n').Where(l => l.StartsWith("[Chat]")));

        [Fact]
        public void ACommandRunsChoicesHoldForTheRunOnly_AndTheHostsValuesComeBackOnceThePlayersAreGone()
        {
            WriteChoices("White items shared = Off\nEquipment shared = On\n");
            LoadAll();

            StartRun(2);
            Assert.False(Shared("WhiteItemsShared"));
            Assert.True(Shared("EquipmentShared"));
            Assert.True(DisabledOnThePage("White items shared"));
            // The run's values are live, but ShareSuite's file still holds the host's.
            Assert.Contains("WhiteItemsShared = true", ShareSuiteFile);
            Assert.Contains("EquipmentShared = false", ShareSuiteFile);

            DestroyRun();
            // One second after the run ends the run's values remain, because players are still
            // listed.
            Frames(2);
            Assert.False(Shared("WhiteItemsShared"));

            PlayerCharacterMasterController.instances.Clear();
            // Once the player list is empty, a single frame brings the host's values back.
            Frames(1);
            Assert.True(Shared("WhiteItemsShared"));
            Assert.False(Shared("EquipmentShared"));
            Assert.False(DisabledOnThePage("White items shared"));
            Assert.Contains("WhiteItemsShared = true", ShareSuiteFile);
        }

        [Fact]
        public void TheLobbyLineTellsWhatCommandChanges_AndTheOffLineFollows()
        {
            WriteChoices("Red items shared = Off\n");
            LoadAll();

            // The first off rulebook says nothing. The on rulebook brings the on line, and turning
            // Command off again brings the off line.
            SetLobbyRules(command: false);
            SetLobbyRules(command: true);
            SetLobbyRules(command: false);

            Assert.Equal("[Chat] <style=cEvent>Artifact of Command is on: red items won't be shared this run.</style>\n" +
                         "[Chat] <style=cEvent>Artifact of Command is off: this run shares what ShareSuite's settings say.</style>", ChatLines);
        }

        [Fact]
        public void TheRunStartLineGoesOutOnceOnTheFirstStage_ThreeSecondsAfterAHudIsUp()
        {
            LoadAll();
            StartRun(2);

            Stage.onStageStartGlobal?.Invoke(new Stage());
            Frames(2);
            RoR2.UI.HUD.readOnlyInstanceList.Add(new RoR2.UI.HUD());
            // Six frames after the HUD is exactly three seconds, and no line has gone out yet.
            Frames(6);
            Assert.Equal("", ChatLines);

            Frames(1);
            // A second stage start must not send the line again. Equipment stays out of the line
            // because its default is off.
            Stage.onStageStartGlobal?.Invoke(new Stage());
            Frames(10);
            Assert.Equal("[Chat] <style=cEvent>Shared this run: white, green and red items, plus money. Everything else stays with whoever picks it up.</style>", ChatLines);
        }

        [Fact]
        public void NoRunStartLineInASinglePlayerRun_UnlessShareSuitesMultiplayerCheckIsOverridden()
        {
            LoadAll();
            RoR2.UI.HUD.readOnlyInstanceList.Add(new RoR2.UI.HUD());

            StartRun(1);
            Stage.onStageStartGlobal?.Invoke(new Stage());
            Frames(8);
            Assert.Equal("", ChatLines);

            DestroyRun();
            ShareSuiteEntry<bool>("Debug", "OverrideMultiplayerCheck").Value = true;
            // The player from the first run is still listed, so this is again a one-player run.
            // Only the override lets the line out.
            StartRun(0);
            Stage.onStageStartGlobal?.Invoke(new Stage());
            Frames(8);
            Assert.StartsWith("[Chat] <style=cEvent>Shared this run:", ChatLines);
        }

        [Fact]
        public void WithTheChatTogglesOffNeitherLineIsSent()
        {
            File.WriteAllText(Path.Combine(ConfigFolder, Plugin.Guid + ".cfg"),
                "[In Command runs]\nRed items shared = Off\n[Chat]\nLobby line = false\nRun start line = false\n");
            LoadAll();
            RoR2.UI.HUD.readOnlyInstanceList.Add(new RoR2.UI.HUD());

            SetLobbyRules(command: true);
            StartRun(2);
            Stage.onStageStartGlobal?.Invoke(new Stage());
            Frames(8);

            Assert.Equal("", ChatLines);
        }

        [Fact]
        public void AHostsOwnChangesMidRunAreKeptAndSavedWithTheHostsValues()
        {
            WriteChoices("White items shared = Off\nEquipment shared = On\n");
            LoadAll();
            StartRun(2);

            // The host changes Equipment, a run choice, and Green, which has no run choice.
            ShareSuiteEntry<bool>("Settings", "EquipmentShared").Value = false;
            ShareSuiteEntry<bool>("Settings", "GreenItemsShared").Value = false;

            Assert.False(Shared("EquipmentShared"));
            // Equipment's row is no longer disabled once the host has set it.
            Assert.False(DisabledOnThePage("Equipment shared"));
            Assert.False(Shared("WhiteItemsShared"));
            Assert.Contains("GreenItemsShared = false", ShareSuiteFile);
            Assert.Contains("WhiteItemsShared = true", ShareSuiteFile);

            DestroyRun();
            PlayerCharacterMasterController.instances.Clear();
            Frames(1);
            Assert.False(Shared("EquipmentShared"));
            Assert.False(Shared("GreenItemsShared"));
            Assert.True(Shared("WhiteItemsShared"));
        }

        [Fact]
        public void TheHostsValuesComeBackAfterTenSecondsWhenPlayersNeverLeave()
        {
            WriteChoices("White items shared = Off\n");
            LoadAll();
            StartRun(2);

            DestroyRun();
            // Nineteen frames is 9.5 seconds. The twentieth reaches ten seconds and restores the
            // values while players are still listed.
            Frames(19);
            Assert.False(Shared("WhiteItemsShared"));
            Frames(1);
            Assert.True(Shared("WhiteItemsShared"));
        }

        [Fact]
        public void DestroyingThePluginPutsTheHostsValuesBack()
        {
            WriteChoices("All of ShareSuite = Off\n");
            var plugin = LoadAll();
            StartRun(2);
            Assert.False(Shared("ModEnabled"));

            // Destroying the plug-in restores the host's values at once, both live and in the
            // file.
            MonoBehaviour.Destroy(plugin);

            Assert.True(Shared("ModEnabled"));
            Assert.Contains("ModEnabled = true", ShareSuiteFile);
        }
    }
}
