/*
 * Stand-in for the game's run, stage, lobby and application events, which the host raises by
 * invoking these static delegates, and for the players and HUDs the host adds.
 */
using System;
using System.Collections.Generic;

namespace RoR2
{
    public class Run
    {
        public static Action<Run> onRunStartGlobal;
        public static Action<Run> onRunDestroyGlobal;
        /// <summary>The run in progress, or null.</summary>
        public static Run instance;
    }

    public class Stage
    {
        public static Action<Stage> onStageStartGlobal;
    }

    public class PreGameController
    {
        public static Action<PreGameController, RuleBook> onPreGameControllerSetRuleBookGlobal;
    }

    public static class RoR2Application
    {
        public static Action onLoad;
    }

    public class PlayerCharacterMasterController
    {
        public static readonly List<PlayerCharacterMasterController> instances = new List<PlayerCharacterMasterController>();
    }
}

namespace RoR2.UI
{
    public class HUD
    {
        public static readonly List<HUD> readOnlyInstanceList = new List<HUD>();
    }
}
