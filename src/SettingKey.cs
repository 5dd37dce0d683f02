/*
 * Decides which ShareSuite toggles a Command run may ask about, turns the host's on/off answers
 * into a set of changes, and applies and later undoes them on a setting store. RunPlan.Changes
 * compares each choice with the current value and keeps only the differences. RunOverride.Start
 * records the host's values and writes the run's values with per-write saving off, and End writes
 * the recorded values back. The store's write hook must call SettingChanged, which drops a key the
 * host edits mid-run and saves the file with the host's values rather than the run's.
 * ShareSuiteRows holds the key shapes and the word forms that the chat lines build on.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ShareSuiteOptions
{
    /// <summary>
    /// A setting's identity. Section and key are the pair BepInEx and the mod's own helpers
    /// both name settings with; nothing here knows how a binding is stored.
    /// </summary>
    public readonly struct SettingKey : IEquatable<SettingKey>
    {
        public SettingKey(string section, string key)
        {
            Section = section;
            Key = key;
        }

        public string Section { get; }
        public string Key { get; }

        /// <summary>
        /// Comparison is ordinal, so case counts: "settings" and "Settings" are different sections.
        /// </summary>
        public bool Equals(SettingKey other) =>
            string.Equals(Section, other.Section, StringComparison.Ordinal)
            && string.Equals(Key, other.Key, StringComparison.Ordinal);

        public override bool Equals(object obj) => obj is SettingKey other && Equals(other);
        /// <summary>
        /// A null section or key hashes as empty while Equals still tells null and empty apart;
        /// equal keys always hash alike, which is all a dictionary needs.
        /// </summary>
        public override int GetHashCode() =>
            ((Section ?? "").GetHashCode(StringComparison.Ordinal) * 31)
            + (Key ?? "").GetHashCode(StringComparison.Ordinal);

        public override string ToString() => $"[{Section}] {Key}";

        public static bool operator ==(SettingKey left, SettingKey right) => left.Equals(right);
        public static bool operator !=(SettingKey left, SettingKey right) => !left.Equals(right);
    }

    /// <summary>
    /// How a binding's value is read and written; a read reports whether the key was present.
    /// </summary>
    public interface ISettingStore
    {
        bool TryGet(SettingKey key, out bool value);
        void Write(SettingKey key, bool value);
        /// <summary>Whether to flush the file on every write.</summary>
        bool SaveOnSet { get; set; }
        void Save();
    }

    /// <summary>
    /// What kind of value a setting holds. Only toggles fit the Command override:
    /// it is one checkbox asking an either-or question about a toggle.
    /// </summary>
    public enum SettingKind
    {
        Toggle,
        Number,
        Decimal,
        Text,
        Other
    }

    /// <summary>
    /// Which ShareSuite settings there are and how to read a name out of a key.
    /// </summary>
    public static class ShareSuiteRows
    {
        /// <summary>
        /// It sits in the sharing section but lacks the Shared suffix, so IsSharing rejects it;
        /// HasCommandChoice names it separately and CommandLabel shows it as "All of ShareSuite".
        /// </summary>
        public static readonly SettingKey ModEnabled = new SettingKey(SharingSection, "ModEnabled");
        /// <summary>
        /// It has IsSharing's shape, but HasCommandChoice leaves it out, so money is never a
        /// Command choice, though ChatLines still names it when it is on.
        /// </summary>
        public static readonly SettingKey Money = new SettingKey(SharingSection, "MoneyShared");
        /// <summary>
        /// It sits in the debug section, so OnPage never gives it a row.
        /// </summary>
        public static readonly SettingKey OverrideMultiplayerCheck = new SettingKey(DebugSection, "OverrideMultiplayerCheck");
        public static readonly SettingKey SacrificeFix = new SettingKey("Balance", "SacrificeFixEnabled");

        public const string SharingSection = "Settings";
        public const string DebugSection = "Debug";
        /// <summary>
        /// IsSharing needs a key longer than this suffix: "MoneyShared" (11 characters) passes,
        /// while a key that is only "Shared" is not a switch.
        /// </summary>
        private const string Shared = "Shared";
        /// <summary>
        /// Noun strips this suffix instead of Shared when IsItemTier holds, so an item tier's noun
        /// leaves out the word items, which ChatLines adds once for the whole group.
        /// </summary>
        private const string ItemsShared = "ItemsShared";

        public const string RiskOfOptionsGuid = "com.rune580.riskofoptions";
        public const string InLobbyConfigGuid = "com.KingEnderBrine.InLobbyConfig";

        /// <summary>
        /// Does ShareSuite have its own page in the pause menu's mod options?
        /// Risk of Options put it there, and the page it adds would sit
        /// beside the Command override rather than inside it.
        /// </summary>
        public static bool ShareSuiteHasOwnPage(IEnumerable<string> shareSuiteDependencies) =>
            shareSuiteDependencies?.Any(d => StringComparer.Ordinal.Equals(d, RiskOfOptionsGuid)) == true;

        /// <summary>
        /// Does ShareSuite have its own panel in the lobby?
        /// A declared InLobbyConfig dependency counts, and so does a panel
        /// whose name matches ShareSuite's.
        /// </summary>
        public static bool ShareSuiteHasOwnLobbyPanel(
            IEnumerable<string> shareSuiteDependencies,
            IEnumerable<string> panelNames,
            string shareSuiteName)
        {
            // The dependency id is matched case-sensitively; a null list falls through to the name
            // check.
            if (shareSuiteDependencies != null
                && shareSuiteDependencies.Any(d => StringComparer.Ordinal.Equals(d, InLobbyConfigGuid)))
                return true;
            // Panel names are compared ignoring case; a null or empty ShareSuite name never
            // matches, so without the dependency the answer is false.
            return panelNames != null
                && !string.IsNullOrEmpty(shareSuiteName)
                && panelNames.Any(n =>
                    StringComparer.OrdinalIgnoreCase.Equals(n, shareSuiteName));
        }

        /// <summary>
        /// The override's order on the page, given the other sections on it:
        /// ShareSuite's sharing section first, then the Command section, then
        /// ShareSuite's other sections, then Chat's.
        /// </summary>
        public static IReadOnlyList<string> SectionOrder(
            IEnumerable<string> shareSuiteSections, string commandSection, string chatSection)
        {
            // Duplicates are dropped in first-seen order; commandSection and chatSection are not
            // checked against this list.
            var sections = (shareSuiteSections ?? Enumerable.Empty<string>())
                .Distinct(StringComparer.Ordinal).ToList();
            var order = new List<string>();
            // The sharing section leads only when ShareSuite has one; otherwise the Command
            // section comes first. Example: ["Balance", "Settings", "Balance"] gives "Settings",
            // command, "Balance", chat.
            if (sections.Contains(SharingSection, StringComparer.Ordinal))
                order.Add(SharingSection);
            order.Add(commandSection);
            order.AddRange(sections.Where(s => !StringComparer.Ordinal.Equals(s, SharingSection)));
            order.Add(chatSection);
            return order;
        }

        /// <summary>
        /// Which settings get a row: every known kind, minus the debug section's.
        /// </summary>
        public static bool OnPage(SettingKey key, SettingKind kind) =>
            kind != SettingKind.Other
            && !StringComparer.Ordinal.Equals(key.Section, DebugSection);

        /// <summary>
        /// The tier switches, one per shared thing, named after what they share:
        /// "MoneyShared". The section is matched by shape rather than listed here.
        /// </summary>
        public static bool IsSharing(SettingKey key) =>
            StringComparer.Ordinal.Equals(key.Section, SharingSection)
            && key.Key != null && key.Key.Length > Shared.Length
            && key.Key.EndsWith(Shared, StringComparison.Ordinal);

        /// <summary>What Command's <see cref="RunOverride"/> asks the host about.</summary>
        public static bool HasCommandChoice(SettingKey key, SettingKind kind) =>
            kind == SettingKind.Toggle &&
            ((IsSharing(key) && key != Money) || key == SacrificeFix || key == ModEnabled);

        /// <summary>
        /// The name Command shows for a choice; the mod switch is "All of ShareSuite",
        /// the same switch named the way it is used.
        /// </summary>
        public static string CommandLabel(SettingKey key) =>
            key == ModEnabled ? "All of ShareSuite" : Label(key.Key);

        /// <summary>
        /// Reads a canonical ShareSuite key as words: "SacrificeSharedChance" is
        /// "Sacrifice shared chance"; an acronym ("UI", "AoC") stays one run.
        /// </summary>
        public static string Label(string key)
        {
            // Null and empty come back unchanged.
            if (string.IsNullOrEmpty(key)) return key;
            var words = new System.Text.StringBuilder(key.Length + 8);
            for (var i = 0; i < key.Length; i++)
            {
                var c = key[i];
                // An upper-case letter starts a word when the letter before it is lower case, or
                // when the next one is. That ends an upper-case run just before a new word:
                // "UIThing" breaks only before T, giving "UI thing".
                var wordStart = i > 0 && char.IsUpper(c) &&
                    (char.IsLower(key[i - 1]) || (i + 1 < key.Length && char.IsLower(key[i + 1])));
                if (wordStart) words.Append(' ');
                // The first character is upper-cased and each later word start lower-cased; other
                // letters keep their case. In "SacrificeSharedChance" the breaks fall before the S
                // at index 9 and the C at index 15.
                words.Append(i == 0 ? char.ToUpperInvariant(c)
                    : wordStart ? char.ToLowerInvariant(c) : c);
            }
            return words.ToString();
        }

        /// <summary>"MoneyShared" is named from the thing it shares.</summary>
        public static string Noun(SettingKey key) =>
            Label(IsItemTier(key) ? key.Key.Substring(0, key.Key.Length - ItemsShared.Length)
                                  : key.Key.Substring(0, key.Key.Length - Shared.Length)).ToLowerInvariant();

        /// <summary>A switch named ...ItemsShared shares items of a tier.</summary>
        public static bool IsItemTier(SettingKey key) =>
            IsSharing(key) && key.Key.Length > ItemsShared.Length
            && key.Key.EndsWith(ItemsShared, StringComparison.Ordinal);
    }

    /// <summary>
    /// What a Command run does to one ShareSuite setting.
    /// </summary>
    public enum CommandChoice
    {
        Unchanged,
        On,
        Off
    }

    /// <summary>
    /// Works out what a Command run asks of the host's ShareSuite settings. A record
    /// is written only where ShareSuite currently differs; everything left unchosen
    /// stays as the host set it.
    /// </summary>
    public static class RunPlan
    {
        /// <summary>
        /// True only on the host; Command has no standing in another player's game,
        /// so this never marks a joiner's ShareSuite.
        /// </summary>
        public static Dictionary<SettingKey, bool> Changes(
            bool isHost,
            bool commandOn,
            IReadOnlyDictionary<SettingKey, CommandChoice> choices,
            Func<SettingKey, bool?> current)
        {
            var changes = new Dictionary<SettingKey, bool>();
            // A joiner, a run without Command, or missing inputs all give an empty plan, and
            // RunOverride.Start does nothing with an empty plan.
            if (!isHost || !commandOn || choices == null || current == null) return changes;
            foreach (var pair in choices)
            {
                // Unchanged leaves the host's value alone, so it never enters the plan.
                if (pair.Value == CommandChoice.Unchanged) continue;
                var value = pair.Value == CommandChoice.On;
                var now = current(pair.Key);
                // The comparison is lifted: a key the reader can't find returns null, which
                // differs from both true and false, so it is kept and Start later reports it as
                // unsupported. A key already at the chosen value is left out.
                if (now != value) changes[pair.Key] = value;
            }
            return changes;
        }
    }

    /// <summary>
    /// Applies a Command run's ShareSuite setting changes and puts the host's own
    /// values back when the run ends.
    /// </summary>
    public sealed class RunOverride
    {
        /// <summary>How long a leaving client waits for the rest to have left.</summary>
        public const float MaxEndWait = 10f;

        /// <summary>
        /// Ending waits until no player masters are left, or until the wait
        /// reaches the cap.
        /// </summary>
        public static bool CanEndNow(int playerMasters, float waitedSeconds) =>
            playerMasters == 0 || waitedSeconds >= MaxEndWait;

        /// <summary>
        /// A run is in progress exactly while a store is held: Start sets it and End clears it,
        /// including when every change proved unsupported.
        /// </summary>
        public bool Active => store != null;
        public bool Covers(SettingKey key) => forRun.ContainsKey(key);

        /// <summary>
        /// The host's values from before the run, written back by End and by every mid-run save.
        /// </summary>
        private readonly Dictionary<SettingKey, bool> own = new Dictionary<SettingKey, bool>();
        /// <summary>
        /// The values the run wrote; a key stays here until the host sets it to something else or
        /// the run ends.
        /// </summary>
        private readonly Dictionary<SettingKey, bool> forRun = new Dictionary<SettingKey, bool>();
        private ISettingStore store;
        /// <summary>
        /// SaveOnSet as the host had it, restored by End.
        /// </summary>
        private bool storeSavedOnSet;
        /// <summary>
        /// Set around this class's own writes so that SettingChanged, called back from the store's
        /// write hook, ignores them instead of reading them as the host's edits.
        /// </summary>
        private bool writing;

        /// <summary>Keys the store doesn't support; the caller reports those per run.</summary>
        public IReadOnlyList<SettingKey> Start(IReadOnlyDictionary<SettingKey, bool> changes, ISettingStore settings)
        {
            // Any earlier run is restored first, so own never records a run value as the host's.
            End();
            var unsupported = new List<SettingKey>();
            // With nothing to apply, no store is taken and Active stays false.
            if (changes == null || settings == null || changes.Count == 0) return unsupported;

            store = settings;
            storeSavedOnSet = settings.SaveOnSet;
            // the run's values are not to reach the file on every write
            settings.SaveOnSet = false;

            writing = true;
            try
            {
                foreach (var pair in changes)
                {
                    // A key the store can't read is neither written nor restored; it is only
                    // returned.
                    if (!settings.TryGet(pair.Key, out var current))
                    {
                        unsupported.Add(pair.Key);
                        continue;
                    }
                    // The value read before the write is what End puts back.
                    own[pair.Key] = current;
                    forRun[pair.Key] = pair.Value;
                    settings.Write(pair.Key, pair.Value);
                }
            }
            finally { writing = false; }

            // When every key was unsupported, End puts SaveOnSet back, so no empty run stays
            // active.
            if (forRun.Count == 0) End();
            return unsupported;
        }

        /// <summary>
        /// Called from the store's write hook. A write to a covered key other than the
        /// run's own value is the host changing it on purpose; it is kept, and only this
        /// key stops being restored when the run ends.
        /// </summary>
        public void SettingChanged(SettingKey key)
        {
            // Writes made by this class, or made while no run is active, are not the host's edits.
            if (!Active || writing) return;
            // A write that leaves the run's value in place keeps the key covered; an uncovered key
            // only triggers the save below.
            if (forRun.TryGetValue(key, out var runValue) && store.TryGet(key, out var now) && now != runValue)
            {
                // Dropping the key from both maps makes End and later saves leave the host's new
                // value alone. Example: the run set a key true and the host sets it false, so the
                // key is removed and false stays after the run.
                forRun.Remove(key);
                own.Remove(key);
            }
            // save the host's own values now rather than the run's
            SaveOwnValues();
        }

        public void End()
        {
            // End does nothing when no run is active, so Start can always call it first.
            if (!Active) return;
            writing = true;
            try
            {
                // The host's values are written while SaveOnSet is still off, and then a single
                // Save flushes them if the host had per-write saving on.
                foreach (var pair in own) store.Write(pair.Key, pair.Value);
                store.SaveOnSet = storeSavedOnSet;
                if (storeSavedOnSet) store.Save();
            }
            finally
            {
                // These run in finally, so a failing write still ends the run and releases the
                // store.
                writing = false;
                own.Clear();
                forRun.Clear();
                store = null;
            }
        }

        /// <summary>
        /// Saves with the configured values in place, then puts the run's values
        /// back; what reaches the file is what the host chose.
        /// </summary>
        private void SaveOwnValues()
        {
            writing = true;
            try
            {
                // With SaveOnSet off, only this Save flushes, so the file gets the host's values;
                // the run's values go back right after for the rest of the run.
                foreach (var pair in own) store.Write(pair.Key, pair.Value);
                store.Save();
                foreach (var pair in forRun) store.Write(pair.Key, pair.Value);
            }
            finally { writing = false; }
        }
    }
}
