/*
 * Builds the run-start chat line and the word lists that it and LobbyAnnouncer share. Sharing keys
 * become nouns through ShareSuiteRows.Noun, item tiers are gathered into one "… items" phrase, and
 * Join links the words in the order they come.
 */
using System.Collections.Generic;
using System.Linq;

namespace ShareSuiteOptions
{
    /// <summary>
    /// Sentences Command prints at the start of a run and keeps on the lobby screen.
    /// </summary>
    public static class ChatLines
    {
        public const string OffForCommandRun =
            "ShareSuite is off for this Command run: everything stays with whoever picks it up, money included.";

        private const string Rest = "Everything else stays with whoever picks it up.";

        public static string RunStart(
            bool shareSuiteOn, bool multiplayer, IEnumerable<KeyValuePair<SettingKey, bool>> sharing,
            bool turnedOffForRun = false)
        {
            // A single-player run gets no line at all.
            if (!multiplayer) return null;
            if (!shareSuiteOn)
                // only when the run said so — a host whose ShareSuite was off and stayed off
                // isn't a Command choice, and Command doesn't speak for it
                return turnedOffForRun ? OffForCommandRun : null;
            if (sharing == null) return null;
            // Only switches that are on and have the sharing shape count, money included. Example:
            // WhiteItemsShared, RedItemsShared and MoneyShared on gives "Shared this run: white
            // and red items, plus money. Everything else stays with whoever picks it up."
            var on = sharing.Where(s => s.Value && ShareSuiteRows.IsSharing(s.Key))
                .Select(s => s.Key).ToList();
            var items = on.Where(ShareSuiteRows.IsItemTier).Select(ShareSuiteRows.Noun).ToList();
            var rest = on.Where(k => !ShareSuiteRows.IsItemTier(k)).Select(ShareSuiteRows.Noun).ToList();
            if (items.Count == 0 && rest.Count == 0)
                return "Nothing is shared this run: everything stays with whoever picks it up.";
            if (items.Count == 0)
                return $"Shared this run: {Join(rest)}. {Rest}";
            var shared = $"Shared this run: {Join(items)} items";
            if (rest.Count > 0) shared += $", plus {Join(rest)}";
            return shared + $". {Rest}";
        }

        /// <summary>
        /// Item tiers come first as one phrase, then the other nouns; the keys must be sharing
        /// keys, since Noun cuts the Shared suffix off.
        /// </summary>
        public static string Things(IEnumerable<SettingKey> keys)
        {
            var list = keys.ToList();
            var words = new List<string>();
            var items = list.Where(ShareSuiteRows.IsItemTier).Select(ShareSuiteRows.Noun).ToList();
            if (items.Count > 0) words.Add($"{Join(items)} items");
            words.AddRange(list.Where(k => !ShareSuiteRows.IsItemTier(k)).Select(ShareSuiteRows.Noun));
            return Join(words);
        }

        public static string Join(IList<string> words)
        {
            if (words == null || words.Count == 0) return "";
            if (words.Count == 1) return words[0];
            // No comma goes before "and": ["white", "red", "money"] gives "white, red and money".
            return $"{string.Join(", ", words.Take(words.Count - 1))} and {words[words.Count - 1]}";
        }
    }
}
