// Stand-in for BepInEx's plug-in base: [BepInPlugin] metadata, BaseUnityPlugin (a MonoBehaviour with
// Info, Logger and a Config file at <Paths.ConfigPath>/<GUID>.cfg) and Paths.ConfigPath (settable;
// by default ./BepInEx/config under the current directory).
using System;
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
            this.Version = Version;
        }
        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }
    }

    public class PluginInfo
    {
        public BepInPlugin Metadata { get; internal set; }
    }

    public static class Paths
    {
        static string configPath;

        /// <summary>Folder of the .cfg files; null goes back to ./BepInEx/config.</summary>
        public static string ConfigPath
        {
            get => configPath ?? Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config");
            set => configPath = value;
        }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            BepInPlugin metadata = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin))
                ?? throw new InvalidOperationException("Plugin type " + GetType().FullName + " has no [BepInPlugin] attribute.");
            Info = new PluginInfo { Metadata = metadata };
            Logger = new ManualLogSource(metadata.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, metadata.GUID + ".cfg"), false, metadata);
        }

        public PluginInfo Info { get; }
        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; }
    }
}
