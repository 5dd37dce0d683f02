/*
 * Checks the plug-in's pure rules without loading anything. ShareSuiteRows decides which
 * ShareSuite settings get a Command-run choice or a row, how sections are ordered, whether
 * ShareSuite brings its own page or panel, and how keys read as labels. RunPlan turns the choices
 * into the values to change for a run. ChatLines and LobbyAnnouncer build the chat text, and
 * LobbyAnnouncer also remembers what it last said.
 */
using System.Collections.Generic;
using ShareSuiteOptions;
using Xunit;

namespace ShareSuiteOptions.Tests
{
    public class ShareSuiteRowsTests
    {
        static SettingKey Settings(string key) => new SettingKey("Settings", key);

        [Fact]
        public void CommandChoicesAreTheSharingTogglesButMoney_PlusSacrificeFixAndModEnabled()
        {
            Assert.True(ShareSuiteRows.HasCommandChoice(Settings("WhiteItemsShared"), SettingKind.Toggle));
            Assert.True(ShareSuiteRows.HasCommandChoice(ShareSuiteRows.SacrificeFix, SettingKind.Toggle));
            Assert.True(ShareSuiteRows.HasCommandChoice(ShareSuiteRows.ModEnabled, SettingKind.Toggle));
            // MoneyShared is a Settings toggle but gets no choice.
            Assert.False(ShareSuiteRows.HasCommandChoice(ShareSuiteRows.Money, SettingKind.Toggle));
            Assert.False(ShareSuiteRows.HasCommandChoice(Settings("WhiteItemsShared"), SettingKind.Number));
            // A key that is only "Shared", with no noun before it, gets no choice.
            Assert.False(ShareSuiteRows.HasCommandChoice(Settings("Shared"), SettingKind.Toggle));
            // The section counts: the same kind of key under Balance gets no choice.
            Assert.False(ShareSuiteRows.HasCommandChoice(new SettingKey("Balance", "LunarItemsShared"), SettingKind.Toggle));
            // The Debug toggle gets no choice either.
            Assert.False(ShareSuiteRows.HasCommandChoice(ShareSuiteRows.OverrideMultiplayerCheck, SettingKind.Toggle));
        }

        [Fact]
        public void RowsLeaveOutTheDebugSectionAndUnknownKinds()
        {
            Assert.True(ShareSuiteRows.OnPage(new SettingKey("Balance", "ItemLimit"), SettingKind.Number));
            // Nothing from the Debug section becomes a row.
            Assert.False(ShareSuiteRows.OnPage(ShareSuiteRows.OverrideMultiplayerCheck, SettingKind.Toggle));
            // A kind the page can't show, given as Other, is left out.
            Assert.False(ShareSuiteRows.OnPage(Settings("SplitMode"), SettingKind.Other));
        }

        [Fact]
        public void SectionsRunSettingsThenCommandThenTheRestThenChat()
        {
            // Trace: Settings comes first, then the Command section. Balance follows only once
            // even though it appears twice. Chat is last.
            Assert.Equal(new[] { "Settings", "Command", "Balance", "Chat" },
                ShareSuiteRows.SectionOrder(new[] { "Balance", "Settings", "Balance" }, "Command", "Chat"));
            // With no Settings section, the Command section leads.
            Assert.Equal(new[] { "Command", "Balance", "Chat" },
                ShareSuiteRows.SectionOrder(new[] { "Balance" }, "Command", "Chat"));
        }

        [Fact]
        public void ShareSuiteHasItsOwnPageOrPanelOnlyWhenItSaysSo()
        {
            Assert.True(ShareSuiteRows.ShareSuiteHasOwnPage(new[] { ShareSuiteRows.RiskOfOptionsGuid }));
            Assert.False(ShareSuiteRows.ShareSuiteHasOwnPage(new[] { ShareSuiteRows.InLobbyConfigGuid }));
            // A null dependency list counts as no own page.
            Assert.False(ShareSuiteRows.ShareSuiteHasOwnPage(null));

            // An InLobbyConfig dependency means ShareSuite brings its own panel, whatever the
            // panel names are.
            Assert.True(ShareSuiteRows.ShareSuiteHasOwnLobbyPanel(new[] { ShareSuiteRows.InLobbyConfigGuid }, null, "ShareSuite"));
            // Panel names match without regard to case: "sharesuite" matches "ShareSuite".
            Assert.True(ShareSuiteRows.ShareSuiteHasOwnLobbyPanel(null, new[] { "Other", "sharesuite" }, "ShareSuite"));
            // A Risk Of Options dependency says nothing about a lobby panel.
            Assert.False(ShareSuiteRows.ShareSuiteHasOwnLobbyPanel(new[] { ShareSuiteRows.RiskOfOptionsGuid }, new[] { "Other" }, "ShareSuite"));
            // An empty name never counts as a match, even against an empty panel name.
            Assert.False(ShareSuiteRows.ShareSuiteHasOwnLobbyPanel(null, new[] { "" }, ""));
        }

        [Fact]
        public void KeysReadAsWords()
        {
            // Each capital starts a new word, and every word after the first is lowercased.
            Assert.Equal("Sacrifice shared chance", ShareSuiteRows.Label("SacrificeSharedChance"));
            // A run of capitals stays one word, so "UIThing" reads "UI thing".
            Assert.Equal("UI thing", ShareSuiteRows.Label("UIThing"));
            // ModEnabled gets its own label rather than "Mod enabled".
            Assert.Equal("All of ShareSuite", ShareSuiteRows.CommandLabel(ShareSuiteRows.ModEnabled));
            Assert.Equal("Red items shared", ShareSuiteRows.CommandLabel(Settings("RedItemsShared")));
            // The noun is the key without "ItemsShared", lowercased.
            Assert.Equal("lunar", ShareSuiteRows.Noun(Settings("LunarItemsShared")));
            Assert.Equal("money", ShareSuiteRows.Noun(ShareSuiteRows.Money));
        }
    }

    public class RunPlanTests
    {
        static readonly SettingKey White = new SettingKey("Settings", "WhiteItemsShared");
        static readonly SettingKey Red = new SettingKey("Settings", "RedItemsShared");
        static readonly SettingKey Gone = new SettingKey("Settings", "GoneItemsShared");

        static readonly Dictionary<SettingKey, CommandChoice> Choices = new Dictionary<SettingKey, CommandChoice>
        {
            [White] = CommandChoice.Off,
            [Red] = CommandChoice.On,
            [ShareSuiteRows.ModEnabled] = CommandChoice.Unchanged,
            [Gone] = CommandChoice.On
        };

        /// <summary>
        /// Gone reads as not found (null) and White reads as true. Every other key, Red included,
        /// reads as false.
        /// </summary>
        static bool? Current(SettingKey key) => key == Gone ? null : key == White;

        [Fact]
        public void KeepsTheChoicesThatDifferAndTheKeysNotFound()
        {
            // Trace: White's Off differs from true and is kept as false. Red's On differs from
            // false and is kept as true. ModEnabled is Unchanged and dropped. Gone is not found
            // and kept as true.
            var changes = RunPlan.Changes(isHost: true, commandOn: true, Choices, Current);

            Assert.Equal(new Dictionary<SettingKey, bool> { [White] = false, [Red] = true, [Gone] = true }, changes);
        }

        [Fact]
        public void IsEmptyOffTheHostOrWithoutCommand()
        {
            // With either flag false there is nothing to change, whatever the choices are.
            Assert.Empty(RunPlan.Changes(isHost: false, commandOn: true, Choices, Current));
            Assert.Empty(RunPlan.Changes(isHost: true, commandOn: false, Choices, Current));
        }
    }

    public class ChatLinesTests
    {
        static KeyValuePair<SettingKey, bool> Setting(string section, string key, bool on) =>
            new KeyValuePair<SettingKey, bool>(new SettingKey(section, key), on);

        /// <summary>
        /// Green is off here, and the last two entries never get words of their own in the line.
        /// </summary>
        static readonly KeyValuePair<SettingKey, bool>[] Sharing =
        {
            Setting("Settings", "ModEnabled", true),
            Setting("Settings", "WhiteItemsShared", true),
            Setting("Settings", "GreenItemsShared", false),
            Setting("Settings", "RedItemsShared", true),
            Setting("Settings", "MoneyShared", true),
            Setting("Settings", "EquipmentShared", true),
            Setting("Balance", "SacrificeFixEnabled", true)
        };

        [Fact]
        public void RunStartNamesTheItemTiersThenTheOtherSharing()
        {
            // Item tiers are named together before "items". The other sharing follows after
            // "plus". Green drops out because it is false.
            Assert.Equal("Shared this run: white and red items, plus money and equipment. Everything else stays with whoever picks it up.",
                ChatLines.RunStart(true, true, Sharing));
            Assert.Equal("Shared this run: money. Everything else stays with whoever picks it up.",
                ChatLines.RunStart(true, true, new[] { Setting("Settings", "MoneyShared", true) }));
            // With nothing on, the line changes its wording instead of listing an empty set.
            Assert.Equal("Nothing is shared this run: everything stays with whoever picks it up.",
                ChatLines.RunStart(true, true, new[] { Setting("Settings", "MoneyShared", false) }));
        }

        [Fact]
        public void RunStartSpeaksOfShareSuiteOffOnlyWhenTheRunTurnedItOff()
        {
            // With either of the first two flags false there is no line.
            Assert.Null(ChatLines.RunStart(true, false, Sharing));
            Assert.Null(ChatLines.RunStart(false, true, Sharing));
            // turnedOffForRun gives the fixed off line, even with the first flag false.
            Assert.Equal(ChatLines.OffForCommandRun, ChatLines.RunStart(false, true, Sharing, turnedOffForRun: true));
        }

        [Fact]
        public void JoinPutsAndBeforeTheLastWord()
        {
            // Words are joined with commas, and "and" goes before the last one. A single word
            // stands alone.
            Assert.Equal("white, red and money", ChatLines.Join(new[] { "white", "red", "money" }));
            Assert.Equal("money", ChatLines.Join(new[] { "money" }));
        }
    }

    public class LobbyAnnouncerTests
    {
        static readonly SettingKey White = new SettingKey("Settings", "WhiteItemsShared");
        static readonly SettingKey Red = new SettingKey("Settings", "RedItemsShared");

        [Fact]
        public void SpeaksWhenCommandFlips_AndOnceForEachState()
        {
            var lobby = new LobbyAnnouncer();
            var plan = new Dictionary<SettingKey, bool> { [White] = true, [Red] = false, [ShareSuiteRows.SacrificeFix] = true };

            // The plan's items are sorted into shared and not shared. SacrificeFix adds no words
            // to the line.
            Assert.Equal("Artifact of Command is on: white items will be shared this run, red items won't.", lobby.Update(true, true, plan));
            // The same Command state a second time gives nothing, because the announcer remembers
            // its last line.
            Assert.Null(lobby.Update(true, true, plan));
            Assert.Equal("Artifact of Command is off: this run shares what ShareSuite's settings say.", lobby.Update(true, false, plan));
            Assert.Null(lobby.Update(true, false, plan));

            lobby.Reset();
            // After Reset, a false first flag gives no line even with Command on.
            Assert.Null(lobby.Update(false, true, plan));
        }

        [Fact]
        public void AnOffLineOnlyFollowsAnOnLine()
        {
            var lobby = new LobbyAnnouncer();
            var onlySacrifice = new Dictionary<SettingKey, bool> { [ShareSuiteRows.SacrificeFix] = true };

            // A plan with nothing to name gives no on line. The off line then stays quiet too,
            // since it only answers an on line.
            Assert.Null(lobby.Update(true, true, onlySacrifice));
            Assert.Null(lobby.Update(true, false, onlySacrifice));
        }

        [Fact]
        public void TheRunsModEnabledChoiceWinsOverTheHosts()
        {
            var off = new Dictionary<SettingKey, bool> { [ShareSuiteRows.ModEnabled] = false, [White] = true };
            var on = new Dictionary<SettingKey, bool> { [ShareSuiteRows.ModEnabled] = true, [White] = true };

            // The plan's ModEnabled false wins over ShareSuite being on, and the line says money
            // is off too.
            Assert.Equal("Artifact of Command is on: ShareSuite is off this run, so nothing is shared, money included.",
                new LobbyAnnouncer().Update(true, true, off, shareSuiteOn: true));
            Assert.Equal("Artifact of Command is on: ShareSuite is on this run, and white items will be shared.",
                new LobbyAnnouncer().Update(true, true, on, shareSuiteOn: false));
            // With ShareSuite off and no ModEnabled in the plan, the White change gives no line.
            Assert.Null(new LobbyAnnouncer().Update(true, true, new Dictionary<SettingKey, bool> { [White] = true }, shareSuiteOn: false));
        }
    }
}
