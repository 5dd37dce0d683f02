/*
 * The host's part: plays the game that loads ShareSuite, InLobbyConfig and ShareSuiteOptions, and
 * prints what a player would see. Input is the cfg files in the config folder (written on the first
 * start, then edited by the user) and the number of players.
 *
 *     dotnet run --project example -- <config folder> [players]
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using InLobbyConfig;
using InLobbyConfig.Fields;
using RiskOfOptions;
using RiskOfOptions.OptionConfigs;
using RiskOfOptions.Options;
using ShareSuite;
using UnityEngine.Networking;

if (args.Length == 0)
{
    Console.WriteLine("Usage: dotnet run --project example -- <config folder> [players]");
    return 1;
}
var players = args.Length > 1 ? int.Parse(args[1], CultureInfo.InvariantCulture) : 2;

Paths.ConfigPath = Path.GetFullPath(args[0]);
NetworkServer.active = true;
Chainloader.Load(typeof(ShareSuitePlugin), typeof(InLobbyConfigPlugin), typeof(ShareSuiteOptions.Plugin));
RoR2.RoR2Application.onLoad?.Invoke();

foreach (var page in ModSettingsManager.Pages)
{
    Console.WriteLine($"\n== Settings page: {page.Value.Name} ({page.Key})");
    Console.WriteLine(page.Value.Description);
    Console.WriteLine(page.Value.Icon == null ? "Icon: the default" : $"Icon: {page.Value.Icon.texture.width}x{page.Value.Icon.texture.height}");
    PrintRows(page.Value);
}
foreach (var panel in ModConfigCatalog.ReadonlyList)
{
    Console.WriteLine($"\n== Lobby panel: {panel.DisplayName}");
    foreach (var section in panel.SectionFields)
    {
        Console.WriteLine($"  [{section.Key}]");
        foreach (var field in section.Value)
        {
            Console.WriteLine($"    {field.DisplayName} = {Text(field.Value)}");
        }
    }
}

var shareSuite = Chainloader.PluginInfos["com.funkfrog_sipondo.sharesuite"].Instance.Config;
var withoutCommand = new RoR2.RuleBook();
var withCommand = new RoR2.RuleBook(RoR2.RoR2Content.Artifacts.commandArtifactDef);
Console.WriteLine("\n== Lobby: the rule book without the Artifact of Command, then with it");
RoR2.PreGameController.onPreGameControllerSetRuleBookGlobal?.Invoke(new RoR2.PreGameController(), withoutCommand);
RoR2.PreGameController.onPreGameControllerSetRuleBookGlobal?.Invoke(new RoR2.PreGameController(), withCommand);

Console.WriteLine($"\n== A run starts with the Artifact of Command and {players} players");
for (var i = 0; i < players; i++)
{
    RoR2.PlayerCharacterMasterController.instances.Add(new RoR2.PlayerCharacterMasterController());
}
var run = RoR2.Run.instance = new RoR2.Run();
RoR2.RunArtifactManager.instance = new RoR2.RunArtifactManager(withCommand);
RoR2.Run.onRunStartGlobal?.Invoke(run);
PrintShareSuite();

Console.WriteLine("\n== The first stage starts, a HUD appears, 4 s of frames run");
RoR2.Stage.onStageStartGlobal?.Invoke(new RoR2.Stage());
RoR2.UI.HUD.readOnlyInstanceList.Add(new RoR2.UI.HUD());
RunFrames(4);

Console.WriteLine("\n== The run is destroyed, the players leave, 1 s of frames runs");
RoR2.Run.instance = null;
RoR2.RunArtifactManager.instance = null;
RoR2.Run.onRunDestroyGlobal?.Invoke(run);
RoR2.UI.HUD.readOnlyInstanceList.Clear();
RoR2.PlayerCharacterMasterController.instances.Clear();
RunFrames(1);
PrintShareSuite();
return 0;

void PrintShareSuite()
{
    Console.WriteLine("\n== ShareSuite's values in the game");
    foreach (var key in shareSuite.Keys)
    {
        Console.WriteLine($"  [{key.Section}] {key.Key} = {Text(shareSuite[key].BoxedValue)}");
    }
    Console.WriteLine("== Rows disabled on the settings page");
    PrintRows(ModSettingsManager.Pages.Values.First(), disabledOnly: true);
    Console.WriteLine($"\n== ShareSuite's cfg file\n{File.ReadAllText(shareSuite.ConfigFilePath).TrimEnd()}");
}

static void RunFrames(float seconds)
{
    for (var i = 0; i < seconds / 0.5f; i++)
    {
        UnityEngine.MonoBehaviour.RunFrame(0.5f);
    }
}

static void PrintRows(ModPage page, bool disabledOnly = false)
{
    foreach (var option in page.Options)
    {
        var choices = option is ChoiceOption ? $" ({string.Join("/", Enum.GetNames(option.Entry.SettingType))})" : "";
        var disabled = option.Config is CheckBoxConfig { checkIfDisabled: { } check } && check() ? " (disabled)" : "";
        if (disabledOnly && disabled == "")
        {
            continue;
        }
        Console.WriteLine($"  [{option.Entry.Definition.Section}] {option.Name} = {Text(option.Entry.BoxedValue)}{choices}{disabled}");
    }
}

static string Text(object value) => Convert.ToString(value, CultureInfo.InvariantCulture);
