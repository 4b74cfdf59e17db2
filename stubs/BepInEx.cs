/*
 * Stand-in for the BepInEx plug-in loader: the plug-in attribute, the base class whose Info and
 * Logger the loader fills in, and a log source that writes to the console. Only the members the
 * plug-in calls are here.
 */
using System;
using System.Reflection;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }

        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = Version;
        }
    }

    public class PluginInfo
    {
        public BepInPlugin Metadata { get; internal set; }
    }

    /// <summary>Reads its own BepInPlugin attribute, as the loader does when it adds a plug-in.</summary>
    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        public PluginInfo Info { get; }
        protected Logging.ManualLogSource Logger { get; }

        protected BaseUnityPlugin()
        {
            Info = new PluginInfo { Metadata = GetType().GetCustomAttribute<BepInPlugin>() };
            Logger = new Logging.ManualLogSource(Info.Metadata.Name);
        }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        public string SourceName { get; }

        public ManualLogSource(string sourceName) => SourceName = sourceName;

        public void LogInfo(object data) => Console.WriteLine($"[Info   :{SourceName}] {data}");
    }
}
