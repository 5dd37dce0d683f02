/*
 * Stand-in for BepInEx's chainloader: the host's load step records each plug-in and wakes it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new Dictionary<string, PluginInfo>();

        /// <summary>
        /// Loads the plug-in types in the order given: reads each one's attributes, creates it,
        /// adds its PluginInfo and calls its Awake.
        /// </summary>
        public static void Load(params Type[] pluginTypes)
        {
            foreach (var type in pluginTypes)
            {
                var metadata = (BepInPlugin)Attribute.GetCustomAttribute(type, typeof(BepInPlugin));
                var info = new PluginInfo
                {
                    Metadata = metadata,
                    Dependencies = type.GetCustomAttributes(typeof(BepInDependency), true).Cast<BepInDependency>().ToList(),
                    Location = type.Assembly.Location,
                    Instance = (BaseUnityPlugin)Activator.CreateInstance(type)
                };
                PluginInfos[metadata.GUID] = info;
                info.Instance.SendMessage("Awake");
            }
        }
    }
}
