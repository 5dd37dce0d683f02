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
return 0;

static void PrintRows(ModPage page)
{
    foreach (var option in page.Options)
    {
        var choices = option is ChoiceOption ? $" ({string.Join("/", Enum.GetNames(option.Entry.SettingType))})" : "";
        var disabled = option.Config is CheckBoxConfig { checkIfDisabled: { } check } && check() ? " (disabled)" : "";
        Console.WriteLine($"  [{option.Entry.Definition.Section}] {option.Name} = {Text(option.Entry.BoxedValue)}{choices}{disabled}");
    }
}

static string Text(object value) => Convert.ToString(value, CultureInfo.InvariantCulture);
