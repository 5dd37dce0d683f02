/*
 * Gives the host one lobby line each time the Command artifact's state flips, or null when nothing
 * should be said. It remembers the last state so that repeated calls stay quiet, and whether an
 * on-line was shown so that an off-line only ever follows one. The on-line says whether the run
 * turns ShareSuite on or off and which sharing switches it changes. Reset forgets both, so the
 * next call speaks again.
 */
using System.Collections.Generic;
using System.Linq;

namespace ShareSuiteOptions
{
    /// <summary>What the host's Artifact of Command state means for ShareSuite this run.</summary>
    public sealed class LobbyAnnouncer
    {
        private bool? lastCommandOn;
        private bool announcedOn;
        private const string Head = "Artifact of Command is on: ";

        public string Update(
            bool isHost,
            bool commandOn,
            IReadOnlyDictionary<SettingKey, bool> changes,
            bool shareSuiteOn = true)
        {
            // The first call after construction or Reset always passes, since null equals neither
            // state.
            if (!isHost || lastCommandOn == commandOn) return null;
            lastCommandOn = commandOn;

            if (!commandOn)
            {
                if (!announcedOn) return null;
                announcedOn = false;
                return "Artifact of Command is off: this run shares what ShareSuite's settings say.";
            }

            changes = changes ?? new Dictionary<SettingKey, bool>();
            // ModEnabled in the plan means the run itself sets ShareSuite, and its value wins over
            // the host's shareSuiteOn.
            var runSetsShareSuite = changes.TryGetValue(ShareSuiteRows.ModEnabled, out var runShareSuiteOn);
            var shareSuiteOnThisRun = runSetsShareSuite ? runShareSuiteOn : shareSuiteOn;
            if (!shareSuiteOnThisRun)
            {
                // ShareSuite left off by the host's own setting is not Command's doing, so nothing
                // is said.
                if (!runSetsShareSuite) return null;
                announcedOn = true;
                return "Artifact of Command is on: ShareSuite is off this run, so nothing is shared, money included.";
            }
            // Only sharing switches are named, so a plan that changes only SacrificeFix produces
            // no tier sentence.
            var sharingChanges = changes.Where(c => ShareSuiteRows.IsSharing(c.Key)).ToList();

            var turnedOn = sharingChanges.Where(c => c.Value).Select(c => c.Key).ToList();
            var turnedOff = sharingChanges.Where(c => !c.Value).Select(c => c.Key).ToList();
            // After "ShareSuite is on this run, and", the words "this run" would repeat, so they
            // are dropped there.
            var when = runSetsShareSuite ? "" : " this run";
            var sentence = TierChanges(turnedOn, turnedOff, when);
            if (runSetsShareSuite)
            {
                announcedOn = true;
                return sentence == null
                    ? "Artifact of Command is on: ShareSuite is on this run."
                    : $"Artifact of Command is on: ShareSuite is on this run, and {sentence}";
            }
            // With no sharing changes and ShareSuite untouched, nothing is announced and
            // announcedOn stays false, so turning Command off later is silent too.
            if (sentence == null) return null;

            announcedOn = true;
            return $"{Head}{sentence}";
        }

        private static string TierChanges(List<SettingKey> willShare, List<SettingKey> wont, string when)
        {
            if (willShare.Count == 0 && wont.Count == 0) return null;
            if (wont.Count == 0) return $"{ChatLines.Things(willShare)} will be shared{when}.";
            if (willShare.Count == 0) return $"{ChatLines.Things(wont)} won't be shared{when}.";
            // Example: WhiteItemsShared on and RedItemsShared off give "white items will be shared
            // this run, red items won't."
            return $"{ChatLines.Things(willShare)} will be shared{when}, {ChatLines.Things(wont)} won't.";
        }

        public void Reset()
        {
            lastCommandOn = null;
            announcedOn = false;
        }
    }
}
