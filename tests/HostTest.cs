/*
 * Gives host-side test classes a shared setup. A new temporary folder becomes BepInEx's config
 * path, and NetworkServer.active is set so the code runs as the server. Console.Out is swapped for
 * a StringWriter that tests read back. The state is static, so parallel test runs are turned off
 * for the whole assembly, and Dispose has to reset every static the tests touch.
 */
using System;
using System.IO;
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using InLobbyConfig;
using RiskOfOptions;
using ShareSuite;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ShareSuiteOptions.Tests
{
    /// <summary>
    /// Plays the host as the example does: a fresh config folder, the host's game, and the
    /// console (log and chat lines) captured. Dispose destroys the plug-ins and clears what the
    /// stand-ins keep.
    /// </summary>
    public abstract class HostTest : IDisposable
    {
        protected const string ShareSuiteGuid = "com.funkfrog_sipondo.sharesuite";
        /// <summary>
        /// Saved before the constructor redirects Console, so Dispose can restore it.
        /// </summary>
        readonly TextWriter console = Console.Out;
        /// <summary>
        /// Field initializers run before the constructor body, so the folder exists when
        /// Paths.ConfigPath is set to it.
        /// </summary>
        protected readonly string ConfigFolder = Directory.CreateTempSubdirectory().FullName;
        protected readonly StringWriter Output = new StringWriter();

        protected HostTest()
        {
            Paths.ConfigPath = ConfigFolder;
            NetworkServer.active = true;
            Console.SetOut(Output);
        }

        /// <summary>Loads the given plug-ins, then this one, and raises the game's load.</summary>
        protected Plugin Load(params Type[] first)
        {
            // Plugin is appended after the given types, so any plug-in it looks for is already
            // loaded. onLoad is raised only once all of them are in.
            Chainloader.Load(first.Append(typeof(Plugin)).ToArray());
            RoR2.RoR2Application.onLoad?.Invoke();
            return (Plugin)Chainloader.PluginInfos[Plugin.Guid].Instance;
        }

        protected Plugin LoadAll() => Load(typeof(ShareSuitePlugin), typeof(InLobbyConfigPlugin));

        /// <summary>
        /// The PluginInfos indexer throws when ShareSuite isn't loaded.
        /// </summary>
        protected static ConfigFile ShareSuiteConfig => Chainloader.PluginInfos[ShareSuiteGuid].Instance.Config;

        protected static ConfigEntry<T> ShareSuiteEntry<T>(string section, string key)
        {
            // The entry stays null when nothing with this section and key was bound.
            ShareSuiteConfig.TryGetEntry(new ConfigDefinition(section, key), out ConfigEntry<T> entry);
            return entry;
        }

        public void Dispose()
        {
            // The plug-ins are destroyed while the run, players and pages still hold this test's
            // objects. Only after that are the statics emptied.
            foreach (var info in Chainloader.PluginInfos.Values)
            {
                MonoBehaviour.Destroy(info.Instance);
            }
            Chainloader.PluginInfos.Clear();
            ModSettingsManager.Pages.Clear();
            ModConfigCatalog.Clear();
            RoR2.PlayerCharacterMasterController.instances.Clear();
            RoR2.UI.HUD.readOnlyInstanceList.Clear();
            RoR2.Run.instance = null;
            RoR2.RunArtifactManager.instance = null;
            Console.SetOut(console);
            Directory.Delete(ConfigFolder, true);
        }
    }
}
