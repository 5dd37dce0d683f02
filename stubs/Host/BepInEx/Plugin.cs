/*
 * Stand-in for BepInEx, the game's mod loader: the plug-in attributes, the plug-in base class with
 * its config file and logger, what the chainloader records of each plug-in, and the config folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
        }

        public string GUID { get; }
        public string Name { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        public enum DependencyFlags
        {
            HardDependency,
            SoftDependency
        }

        /// <summary>Nothing here refuses a plug-in whose hard dependency is missing.</summary>
        public BepInDependency(string DependencyGUID, DependencyFlags Flags = DependencyFlags.HardDependency) =>
            this.DependencyGUID = DependencyGUID;

        public string DependencyGUID { get; }
    }

    /// <summary>
    /// A plug-in's settings go to its own file, named after its GUID, in the host's config folder.
    /// </summary>
    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            var metadata = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, metadata.GUID + ".cfg"), false);
            Logger = new ManualLogSource(metadata.Name);
        }

        public ConfigFile Config { get; }
        protected ManualLogSource Logger { get; }
    }

    public class PluginInfo
    {
        public BaseUnityPlugin Instance { get; internal set; }
        public BepInPlugin Metadata { get; internal set; }
        public IEnumerable<BepInDependency> Dependencies { get; internal set; }
        /// <summary>The path of the plug-in's DLL.</summary>
        public string Location { get; internal set; }
    }

    public static class Paths
    {
        /// <summary>Set by the host before any plug-in loads.</summary>
        public static string ConfigPath { get; set; }
    }
}
