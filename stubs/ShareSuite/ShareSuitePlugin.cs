/*
 * Stand-in for the ShareSuite plug-in: it binds a small set of settings of each kind that
 * ShareSuiteOptions lists, and nothing shares anything here. A blank placeholder icon.png ships
 * beside its DLL.
 */
using BepInEx;

namespace ShareSuite
{
    public enum SplitMode
    {
        Even,
        ByContribution
    }

    [BepInPlugin("com.funkfrog_sipondo.sharesuite", "ShareSuite", "1.0.0")]
    public class ShareSuitePlugin : BaseUnityPlugin
    {
        void Awake()
        {
            Config.Bind("Settings", "ModEnabled", true, "Turns all sharing on or off.");
            Config.Bind("Settings", "MoneyShared", true, "Money picked up is shared with the party.");
            Config.Bind("Settings", "WhiteItemsShared", true, "White items are shared with the party.");
            Config.Bind("Settings", "GreenItemsShared", true, "Green items are shared with the party.");
            Config.Bind("Settings", "RedItemsShared", true, "Red items are shared with the party.");
            Config.Bind("Settings", "EquipmentShared", false, "Equipment is shared with the party.");
            Config.Bind("Settings", "ItemBlacklist", "", "Items that are never shared, separated by commas.");
            Config.Bind("Balance", "SacrificeFixEnabled", true, "Items dropped by the Artifact of Sacrifice are shared less often.");
            Config.Bind("Balance", "ItemLimit", 0, "The most copies of one item a player is given; 0 for no limit.");
            Config.Bind("Balance", "MoneyScale", 1f, "How much of the money picked up each player gets.");
            Config.Bind("Balance", "InterestRate", 0.25, "The part of the money left at a stage's end that is shared.");
            Config.Bind("Balance", "MoneySplit", SplitMode.Even, "How shared money is split.");
            Config.Bind("Debug", "OverrideMultiplayerCheck", false, "Shares in single-player runs too.");
        }
    }
}
