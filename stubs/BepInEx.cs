// Stand-in for BepInEx: the plugin attribute and base class, and settings that hold their defaults, with no file.
using System;
using BepInEx.Configuration;
using UnityEngine;

namespace BepInEx
{
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version) { }
    }

    public class BaseUnityPlugin : MonoBehaviour
    {
        public ConfigFile Config { get; } = new ConfigFile();
    }
}

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        /// <summary>
        /// Gives a fresh default entry; BepInEx reads saved values.
        /// </summary>
        public ConfigEntryBase Bind<T>(string section, string key, T defaultValue) =>
            new ConfigEntryBase { BoxedValue = defaultValue, SettingType = typeof(T) };
    }

    public class ConfigEntryBase
    {
        public object BoxedValue;
        public Type SettingType;
    }
}

namespace BepInEx.Logging
{
    public static class Logger { }
}
