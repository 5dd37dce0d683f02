/*
 * Lists ShareSuite's settings on a Risk of Options page and an InLobbyConfig lobby panel, and
 * binds this mod's own per-setting Command choices and chat toggles. ShareSuite is found through
 * BepInEx's chainloader, and its config file is reached through ConfigStore. When a run starts on
 * the host, RunPlan turns the Command choices into changes, and RunOverride applies them to
 * ShareSuite's config. After the run is destroyed, a coroutine ends the override once the players
 * are gone. Lobby rule-book changes feed LobbyAnnouncer. The first stage of a run posts a chat
 * summary once a HUD exists. Nothing is hooked unless Awake finds ShareSuite.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using RiskOfOptions;
using RiskOfOptions.OptionConfigs;
using RiskOfOptions.Options;
using Sprite = UnityEngine.Sprite;
using Texture2D = UnityEngine.Texture2D;
using Rect = UnityEngine.Rect;
using Vector2 = UnityEngine.Vector2;
using WaitForSecondsRealtime = UnityEngine.WaitForSecondsRealtime;
using ImageConversion = UnityEngine.ImageConversion;
using Coroutine = UnityEngine.Coroutine;
using NetworkServer = UnityEngine.Networking.NetworkServer;
using VanillaArtifacts = RoR2.RoR2Content.Artifacts;

namespace ShareSuiteOptions;

/// <summary>
/// ShareSuite and Risk of Options are hard dependencies, so both are loaded before Awake runs.
/// InLobbyConfig is soft, so AddLobbyPanel must cope when LobbyPanel.Find returns null.
/// </summary>
[BepInPlugin(Guid, Name, Version)]
[BepInDependency(ShareSuiteGuid, BepInDependency.DependencyFlags.HardDependency)]
[BepInDependency(ShareSuiteRows.RiskOfOptionsGuid, BepInDependency.DependencyFlags.HardDependency)]
[BepInDependency(ShareSuiteRows.InLobbyConfigGuid, BepInDependency.DependencyFlags.SoftDependency)]
public sealed class Plugin : BaseUnityPlugin
{
    public const string Guid = "fennovex.ShareSuiteOptions";
    public const string Name = "Unofficial ShareSuite Options";
    public const string Version = "0.1.0";

    /// <summary>
    /// Used to look ShareSuite up. It also owns the settings page when ShareSuite has no page of
    /// its own.
    /// </summary>
    const string ShareSuiteGuid = "com.funkfrog_sipondo.sharesuite";

    /// <summary>
    /// These names also steer LobbyRows, which compares a section name against them to choose the
    /// Command or chat rows.
    /// </summary>
    const string CommandSection = "In Command runs";
    const string ChatSection = "Chat";

    /// <summary>
    /// Left null when Awake returns early, which is why OnDestroy checks it.
    /// </summary>
    ConfigFile shareSuiteConfig;
    string shareSuiteName;
    PluginInfo shareSuiteInfo;

    /// <summary>
    /// Holds one entry per ShareSuite setting that ShareSuiteRows.HasCommandChoice accepts.
    /// BindOwnSettings fills it before BuildPage and AddLobbyPanel read it.
    /// </summary>
    readonly Dictionary<SettingKey, ConfigEntry<CommandChoice>> commandChoices = new Dictionary<SettingKey, ConfigEntry<CommandChoice>>();
    ConfigEntry<bool> lobbyLine;
    ConfigEntry<bool> runLine;

    readonly RunOverride run = new RunOverride();
    readonly LobbyAnnouncer lobby = new LobbyAnnouncer();
    ConfigStore store;

    // The run's line waits for a ready HUD.
    bool runLinePending;
    /// <summary>
    /// The wait started by OnRunEnd. OnRunStart and OnRunEnd stop it first, so a wait left over
    /// from one run can't call run.End during the next.
    /// </summary>
    Coroutine pendingEnd;

    // The page the settings are listed on: ShareSuite's own, or this mod's.
    string pageGuid;
    string pageName;
    /// <summary>
    /// Created on first use by DecimalField.
    /// </summary>
    ConfigFile decimalFields;

    /// <summary>
    /// BindOwnSettings must run before BuildPage, since the page rows are built from
    /// commandChoices. A page failure is caught so the event hooks below are still made.
    /// </summary>
    void Awake()
    {
        if (!Chainloader.PluginInfos.TryGetValue(ShareSuiteGuid, out var info) || info.Instance == null)
        {
            Logger.LogError("ShareSuite isn't loaded; nothing to show or change.");
            return;
        }
        shareSuiteInfo = info;
        shareSuiteConfig = info.Instance.Config;
        shareSuiteName = info.Metadata.Name;
        store = new ConfigStore(shareSuiteConfig);

        BindOwnSettings();
        try
        {
            BuildPage(info);
        }
        catch (Exception e)
        {
            // The run overrides below don't need the page.
            Logger.LogError("Couldn't build ShareSuite's settings page: " + e);
        }

        shareSuiteConfig.SettingChanged += OnShareSuiteSettingChanged;
        RoR2.Run.onRunStartGlobal += OnRunStart;
        RoR2.Run.onRunDestroyGlobal += OnRunEnd;
        RoR2.Stage.onStageStartGlobal += OnStageStart;
        RoR2.PreGameController.onPreGameControllerSetRuleBookGlobal += OnLobbyRulesChanged;
        RoR2.RoR2Application.onLoad += AddLobbyPanel;
    }

    /// <summary>
    /// run.End is called unconditionally, before unhooking. Removing a handler that was never added
    /// does nothing, so the static events are safe to unhook even after an early return in Awake.
    /// </summary>
    void OnDestroy()
    {
        run.End();
        if (shareSuiteConfig != null)
        {
            shareSuiteConfig.SettingChanged -= OnShareSuiteSettingChanged;
        }
        RoR2.Run.onRunStartGlobal -= OnRunStart;
        RoR2.Run.onRunDestroyGlobal -= OnRunEnd;
        RoR2.Stage.onStageStartGlobal -= OnStageStart;
        RoR2.PreGameController.onPreGameControllerSetRuleBookGlobal -= OnLobbyRulesChanged;
        RoR2.RoR2Application.onLoad -= AddLobbyPanel;
    }

    void BindOwnSettings()
    {
        // Walks ShareSuite's entries in the order of its Keys, so the Command choices come out in
        // that order too.
        foreach (var entry in ShareSuiteEntries())
        {
            var key = KeyOf(entry);
            if (!ShareSuiteRows.HasCommandChoice(key, KindOf(entry)))
            {
                continue;
            }
            // ModEnabled gets its own note because it switches all of ShareSuite, while every
            // other key gets the per-setting note. Every choice starts as Unchanged.
            var note = key == ShareSuiteRows.ModEnabled
                ? "All of ShareSuite in runs with Artifact of Command. Off turns ShareSuite off for those runs, money sharing included, and the choices below then change nothing; On turns it on even when ShareSuite's own setting is off. Unchanged keeps ShareSuite's own setting; "
                : "ShareSuite's " + key.Key + " in runs with Artifact of Command. Unchanged keeps ShareSuite's own setting; ";
            commandChoices[key] = Config.Bind(
                CommandSection, ShareSuiteRows.CommandLabel(key), CommandChoice.Unchanged,
                note + "On and Off set it for those runs only and are never saved into ShareSuite's file. Only the host's setting counts.");
        }
        lobbyLine = Config.Bind(ChatSection, "Lobby line", true,
            "When Artifact of Command is switched on in the lobby, the host's game tells every player what the Command choices change.");
        runLine = Config.Bind(ChatSection, "Run start line", true,
            "Once a multiplayer run has started, the host's game tells every player what the run shares.");
    }

    /// <summary>
    /// Builds a fresh list on each call, so later changes to ShareSuite's Keys are picked up.
    /// </summary>
    List<ConfigEntryBase> ShareSuiteEntries() =>
        shareSuiteConfig.Keys.Select(k => shareSuiteConfig[k]).ToList();

    static SettingKey KeyOf(ConfigEntryBase entry) =>
        new SettingKey(entry.Definition.Section, entry.Definition.Key);

    /// <summary>
    /// Maps an entry's value type to a kind for ShareSuiteRows. For example, float and double both
    /// give Decimal, while an enum or any other type gives Other.
    /// </summary>
    static SettingKind KindOf(ConfigEntryBase entry)
    {
        var type = entry.SettingType;
        if (type == typeof(bool)) return SettingKind.Toggle;
        if (type == typeof(int)) return SettingKind.Number;
        if (type == typeof(double) || type == typeof(float)) return SettingKind.Decimal;
        if (type == typeof(string)) return SettingKind.Text;
        return SettingKind.Other;
    }

    void BuildPage(PluginInfo shareSuite)
    {
        // Whether ShareSuite has its own page is judged only from the GUIDs of its declared
        // dependencies.
        var shareSuiteHasOwnPage = ShareSuiteRows.ShareSuiteHasOwnPage(shareSuite.Dependencies.Select(d => d.DependencyGUID));
        if (shareSuiteHasOwnPage)
        {
            pageGuid = Guid;
            pageName = Name;
            AddCommandRows();
            AddChatRows();
            ModSettingsManager.SetModDescription(
                "A choice per item tier, and one for all of ShareSuite, for runs with Artifact of Command, and chat lines telling every player what a run shares. ShareSuite's own settings are on ShareSuite's page.",
                Guid, Name);
            Logger.LogInfo($"Settings page: ShareSuite has its own; {commandChoices.Count} Command choices on this mod's page.");
            return;
        }

        // Otherwise the rows go on ShareSuite's own page, under its GUID and name. The "Settings"
        // section comes first, then the Command choices, then ShareSuite's other sections, then
        // the chat toggles.
        pageGuid = ShareSuiteGuid;
        pageName = shareSuiteName;
        var entries = ShareSuiteEntries().Where(e => ShareSuiteRows.OnPage(KeyOf(e), KindOf(e))).ToList();
        foreach (var entry in entries.Where(e => e.Definition.Section == ShareSuiteRows.SharingSection))
        {
            AddShareSuiteRow(entry);
        }
        AddCommandRows();
        foreach (var entry in entries.Where(e => e.Definition.Section != ShareSuiteRows.SharingSection))
        {
            AddShareSuiteRow(entry);
        }
        AddChatRows();

        ModSettingsManager.SetModDescription(
            "Share items, money and equipment with your party. Unofficial ShareSuite Options shows these settings here, adds a choice per item tier and one for all of ShareSuite for runs with Artifact of Command, and can tell every player in chat what a run shares.",
            ShareSuiteGuid, shareSuiteName);

        // When no icon is found or decoding fails, the page keeps Risk of Options' default icon.
        var icon = LoadPackageIcon(shareSuite.Location);
        if (icon != null)
        {
            ModSettingsManager.SetModIcon(icon, ShareSuiteGuid, shareSuiteName);
        }
        Logger.LogInfo($"Settings page: {entries.Count} ShareSuite settings, {commandChoices.Count} Command choices.");
    }

    void AddCommandRows()
    {
        // Each ChoiceOption lists the CommandChoice values of its entry.
        foreach (var binding in commandChoices)
        {
            var setting = binding.Value;
            var option = new ChoiceConfig
            {
                name = ShareSuiteRows.CommandLabel(binding.Key),
                description = setting.Description.Description
            };
            AddRow(new ChoiceOption(setting, option));
        }
    }

    void AddChatRows()
    {
        AddRow(new CheckBoxOption(lobbyLine));
        AddRow(new CheckBoxOption(runLine));
    }

    /// <summary>
    /// Builds one row from a ShareSuite entry by its value type. An entry of any type not matched
    /// below gets no row.
    /// </summary>
    void AddShareSuiteRow(ConfigEntryBase entry)
    {
        var key = KeyOf(entry);
        var label = ShareSuiteRows.Label(key.Key);
        var description = entry.Description?.Description ?? "";

        switch (entry)
        {
            case ConfigEntry<bool> toggle:
                AddRow(new CheckBoxOption(toggle, new CheckBoxConfig
                {
                    name = label,
                    description = description,
                    // The covered rows are still bound values, so the run
                    // override on them would be one invisible drag away.
                    checkIfDisabled = () => run.Covers(key)
                }));
                break;
            case ConfigEntry<int> integer:
                AddRow(new IntFieldOption(integer, new IntFieldConfig { name = label, description = description }));
                break;
            case ConfigEntry<float> single:
                AddRow(new FloatFieldOption(single, new FloatFieldConfig { name = label, description = description }));
                break;
            case ConfigEntry<double> number:
                // The page edits decimals as floats, so a double goes through
                // a float stand-in kept in step with ShareSuite's entry.
                AddRow(new FloatFieldOption(DecimalField(number), new FloatFieldConfig { name = label, description = description }));
                break;
            case ConfigEntry<string> text:
                AddRow(new StringInputFieldOption(text,
                    new InputFieldConfig { name = label, description = description, submitOn = InputFieldConfig.SubmitEnum.OnExitOrSubmit }));
                break;
        }
    }

    /// <summary>
    /// pageGuid and pageName must already be set. BuildPage sets both on either path before its
    /// first AddRow.
    /// </summary>
    void AddRow(BaseOption option)
    {
        ModSettingsManager.AddOption(option, pageGuid, pageName);
    }

    // A stand-in with ShareSuite's entry's section and key, kept in step both
    // ways; comparing at float precision keeps the round trip from feeding back.
    // The stand-in file is never saved.
    readonly Dictionary<ConfigDefinition, ConfigEntry<float>> decimalStandIns =
        new Dictionary<ConfigDefinition, ConfigEntry<float>>();

    ConfigEntry<float> DecimalField(ConfigEntry<double> setting)
    {
        if (decimalStandIns.TryGetValue(setting.Definition, out var existing))
        {
            return existing;
        }
        decimalFields ??= new ConfigFile(
            Path.Combine(Paths.ConfigPath, Guid + ".decimal-fields.cfg"), saveOnInit: false)
        { SaveOnConfigSet = false };
        // DefaultValue is a boxed double, so it is unboxed to double before narrowing. Casting the
        // object straight to float would throw InvalidCastException.
        var field = decimalFields.Bind(setting.Definition, (float)(double)setting.DefaultValue, setting.Description);
        decimalStandIns[setting.Definition] = field;
        // The value is copied before either handler is attached, so this first copy writes nothing
        // back into ShareSuite's entry.
        field.Value = (float)setting.Value;
        field.SettingChanged += (_, _) =>
        {
            // Each change sets the other setting, which must settle
            // instead of feeding back.
            if (field.Value != (float)setting.Value)
            {
                setting.Value = field.Value;
            }
        };
        setting.SettingChanged += (_, _) => field.Value = (float)setting.Value;
        return field;
    }

    // The same rows, in the same sections, inside InLobbyConfig's lobby panel.
    // A field it doesn't recognise is left out with a warning.
    void AddLobbyPanel()
    {
        // InLobbyConfig's fields exist from RoR2 Application start, after
        // mods have loaded, so the layout is built then rather than in Awake.
        try
        {
            // With no InLobbyConfig panel there is nothing to add to.
            var panel = LobbyPanel.Find();
            if (panel == null)
            {
                return;
            }
            // ShareSuite's own lobby page, where there is one, already shows
            // its options: the lobby gets only this mod's choices then.
            var shareSuiteOwnPanel = ShareSuiteRows.ShareSuiteHasOwnLobbyPanel(
                shareSuiteInfo.Dependencies.Select(d => d.DependencyGUID), panel.ListedNames(), shareSuiteName);
            // When ShareSuite has its own lobby page, rows is empty. ShareSuite's sections then
            // get empty lists, and only the Command and chat sections carry rows.
            var rows = shareSuiteOwnPanel ? new List<ConfigEntryBase>() : ShareSuiteEntries().Where(e => ShareSuiteRows.OnPage(KeyOf(e), KindOf(e))).ToList();
            var sections = ShareSuiteRows.SectionOrder(rows.Select(e => e.Definition.Section), CommandSection, ChatSection)
                .Select(section => new KeyValuePair<string, List<LobbyRow>>(section, LobbyRows(section, rows)))
                .ToList();
            // Add returns the rows it had no field for. The title is this mod's name or
            // ShareSuite's, matching which rows are shown.
            foreach (var skipped in panel.Add(shareSuiteOwnPanel ? Name : shareSuiteName, sections))
            {
                Logger.LogWarning($"Lobby panel: no field for {skipped.Entry.Definition}; left out.");
            }
            Logger.LogInfo(shareSuiteOwnPanel
                ? $"Lobby panel: ShareSuite has its own; {commandChoices.Count} Command choices under {Name}."
                : $"Lobby panel: {rows.Count} ShareSuite settings, {commandChoices.Count} Command choices.");
        }
        catch (Exception e)
        {
            Logger.LogWarning("Couldn't add the lobby panel to InLobbyConfig: " + e);
        }
    }

    // Widgets, not entries: a double goes through the file's stand-in, as
    // above, so the two versions of a setting never disagree.
    List<LobbyRow> LobbyRows(string section, List<ConfigEntryBase> shareSuiteRows)
    {
        // Command and chat sections are matched by name before ShareSuite's own. A ShareSuite
        // section bearing one of those names would get this mod's rows instead.
        if (section == CommandSection)
        {
            return commandChoices.Select(c =>
                new LobbyRow(c.Value, ShareSuiteRows.CommandLabel(c.Key), c.Value.Description.Description)).ToList();
        }
        if (section == ChatSection)
        {
            return new[] { lobbyLine, runLine }
                .Select(e => new LobbyRow(e, e.Definition.Key, e.Description.Description)).ToList();
        }
        return shareSuiteRows.Where(e => e.Definition.Section == section).Select(entry =>
            new LobbyRow(
                entry is ConfigEntry<double> exact ? DecimalField(exact) : entry,
                ShareSuiteRows.Label(entry.Definition.Key),
                entry.Description?.Description ?? "")).ToList();
    }

    // ShareSuite's own icon, from the package folder it shipped in.
    Sprite LoadPackageIcon(string dllPath)
    {
        // Looks for icon.png in the DLL's folder, then in its parent, and stops at the first file
        // found. For example, for a/b/ShareSuite.dll it checks a/b/icon.png and then a/icon.png. A
        // file that fails to decode returns null without trying the parent.
        try
        {
            var folder = Path.GetDirectoryName(dllPath);
            for (var up = 0; up < 2 && folder != null; up++, folder = Path.GetDirectoryName(folder))
            {
                var candidate = Path.Combine(folder, "icon.png");
                if (!File.Exists(candidate))
                {
                    continue;
                }
                // The 2×2 size is only a starting size; LoadImage resizes the texture to the
                // image.
                var texture = new Texture2D(2, 2);
                if (!ImageConversion.LoadImage(texture, File.ReadAllBytes(candidate)))
                {
                    return null;
                }
                return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
            }
        }
        catch (Exception e)
        {
            Logger.LogWarning("Couldn't load ShareSuite's icon: " + e.Message);
        }
        return null;
    }

    // The override for one run.
    Dictionary<SettingKey, bool> PlanFor(bool commandOn)
    {
        // Snapshots the Command choices at call time. For current, the lambda gives null when the
        // store has no bool entry for a key.
        var choices = commandChoices.ToDictionary(c => c.Key, c => c.Value.Value);
        return RunPlan.Changes(
            isHost: NetworkServer.active,
            commandOn: commandOn,
            choices,
            current: key => store.TryGet(key, out var value) ? value : null);
    }

    void OnRunStart(RoR2.Run started)
    {
        // Cancels any end still waiting from the last run. The lobby state is reset, and a pending
        // line is cleared even on clients.
        StopPendingEnd();
        lobby.Reset();
        runLinePending = false;
        if (!NetworkServer.active)
        {
            return;
        }

        var plan = PlanFor(IsCommandEnabled());
        // run.Start returns the keys it couldn't find in ShareSuite's file, and the run goes ahead
        // without them.
        foreach (var unknown in run.Start(plan, store))
        {
            Logger.LogWarning($"ShareSuite has no setting {unknown}; this run leaves it alone.");
        }
        if (run.Active)
        {
            Logger.LogInfo("Command run: " + string.Join(", ", plan.Where(c => run.Covers(c.Key)).Select(c =>
                c.Key.Key + " " + (c.Value ? "on" : "off"))) + " for this run.");
        }

        // Set for every host run, Command or not. OnStageStart then posts the line on the run's
        // first stage.
        runLinePending = runLine.Value;
    }

    void OnRunEnd(RoR2.Run ended)
    {
        runLinePending = false;
        StopPendingEnd();
        // The wait starts only when an override is active. Otherwise there is nothing to end.
        if (run.Active)
        {
            // Written back only once the run is really over.
            pendingEnd = StartCoroutine(EndOnceThePlayersAreGone());
        }
    }

    IEnumerator EndOnceThePlayersAreGone()
    {
        // Polls each frame until RunOverride.CanEndNow accepts the player count and the seconds
        // waited. Unscaled time keeps pauses and time scale from stretching the count.
        for (float waited = 0; !RunOverride.CanEndNow(
                RoR2.PlayerCharacterMasterController.instances.Count, waited);
            waited += UnityEngine.Time.unscaledDeltaTime)
        {
            yield return null;
        }
        // Cleared before run.End so StopPendingEnd won't stop a finished coroutine.
        pendingEnd = null;
        run.End();
    }

    void StopPendingEnd()
    {
        if (pendingEnd == null)
        {
            return;
        }
        StopCoroutine(pendingEnd);
        pendingEnd = null;
    }

    void OnShareSuiteSettingChanged(object sender, SettingChangedEventArgs e)
    {
        // ConfigFile.SettingChanged fires for every entry change, including values written through
        // ConfigStore.Write. RunOverride therefore sees its own writes as well as the player's.
        run.SettingChanged(KeyOf(e.ChangedSetting));
    }

    static bool IsCommandEnabled()
    {
        var artifacts = RoR2.RunArtifactManager.instance;
        // False outside a run, when there is no manager instance or it is disabled.
        return artifacts != null && artifacts.isActiveAndEnabled && artifacts.IsArtifactEnabled(VanillaArtifacts.commandArtifactDef);
    }

    // Each time the lobby's rule book is set, the announcer sees whether
    // Command is picked and what the run would start with.
    void OnLobbyRulesChanged(RoR2.PreGameController controller, RoR2.RuleBook rules)
    {
        // Clients return here, so only the host announces. A null rule book is ignored.
        if (rules == null || !NetworkServer.active)
        {
            return;
        }
        var commandOn = rules.GenerateArtifactMask().HasArtifact(VanillaArtifacts.commandArtifactDef.artifactIndex);
        var plan = PlanFor(commandOn);
        // A missing ModEnabled counts as on here. The run line below counts it as off, because
        // there TryGet must succeed and the value must be true.
        var modOn = !store.TryGet(ShareSuiteRows.ModEnabled, out var on) || on;
        // Update returns null when there is nothing new to say. The line is then built but only
        // sent if the lobby toggle is on.
        var message = lobby.Update(true, commandOn, plan, modOn);
        if (message != null && lobbyLine.Value)
        {
            Broadcast(message);
        }
    }

    // The run line waits for a ready HUD.
    void OnStageStart(RoR2.Stage stage)
    {
        // The flag is cleared before the coroutine starts, so later stages in the same run post
        // nothing.
        if (!runLinePending)
        {
            return;
        }
        runLinePending = false;
        StartCoroutine(PostRunLineWhenHudIsUp());
    }

    IEnumerator PostRunLineWhenHudIsUp()
    {
        // Checks every half second for up to 60 seconds (120 checks) for any HUD. The 3-second
        // pause follows either way, so the line still goes out if no HUD ever appears.
        for (float waited = 0; RoR2.UI.HUD.readOnlyInstanceList.Count == 0 && waited < 60;
            waited += 0.5f)
        {
            yield return new WaitForSecondsRealtime(0.5f);
        }
        yield return new WaitForSecondsRealtime(3);

        // The run may have ended or hosting stopped during the wait, so both are checked again
        // after it.
        if (!NetworkServer.active || RoR2.Run.instance == null)
        {
            yield break;
        }
        var modOn = store.TryGet(ShareSuiteRows.ModEnabled, out var on) && on;
        // OverrideMultiplayerCheck counts as multiplayer too.
        var multiplayer = RoR2.PlayerCharacterMasterController.instances.Count > 1 ||
                          (store.TryGet(ShareSuiteRows.OverrideMultiplayerCheck, out var force) && force);
        // Passes every bool ShareSuite setting with its value at posting time. Settings of other
        // types aren't included.
        var settings = ShareSuiteEntries().OfType<ConfigEntry<bool>>().Select(e => new KeyValuePair<SettingKey, bool>(KeyOf(e), e.Value));
        // The last argument tells ChatLines whether this run's override covers ModEnabled.
        var message = ChatLines.RunStart(modOn, multiplayer, settings, run.Covers(ShareSuiteRows.ModEnabled));
        if (message != null)
        {
            Broadcast(message);
        }
    }

    static void Broadcast(string line)
    {
        // The line is passed as the format parameter, so it appears inside the event style tag.
        RoR2.Chat.SendBroadcastChat(new RoR2.Chat.SimpleChatMessage
        {
            baseToken = "<style=cEvent>{0}</style>",
            paramTokens = new[] { line }
        });
    }

    // The store over a plugin config file: by key, never creating entries.
    sealed class ConfigStore : ISettingStore
    {
        readonly ConfigFile file;

        public ConfigStore(ConfigFile file) => this.file = file;

        /// <summary>
        /// Returns false, with value false, when the file has no bool entry under that section and
        /// key.
        /// </summary>
        public bool TryGet(SettingKey key, out bool value)
        {
            value = false;
            if (!file.TryGetEntry(new ConfigDefinition(key.Section, key.Key), out ConfigEntry<bool> entry))
            {
                return false;
            }
            value = entry.Value;
            return true;
        }

        /// <summary>
        /// A key with no bool entry is skipped silently, so a write never creates an entry.
        /// </summary>
        public void Write(SettingKey key, bool value)
        {
            if (file.TryGetEntry(new ConfigDefinition(key.Section, key.Key), out ConfigEntry<bool> entry))
            {
                entry.Value = value;
            }
        }

        /// <summary>
        /// Exposes the file's autosave flag so a caller can batch writes and then call Save once.
        /// </summary>
        public bool SaveOnSet { get => file.SaveOnConfigSet; set => file.SaveOnConfigSet = value; }
        public void Save() => file.Save();
    }
}
