// Stand-in for the BepInEx loader, which can't be had here: the plug-in attribute, the base class
// that gives a plug-in its log and its config file, and only the members that src/Plugin.cs calls.
using System;
using System.Globalization;
using System.IO;
using BepInEx.Configuration;
using BepInEx.Logging;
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

    public class BaseUnityPlugin : MonoBehaviour
    {
        protected ManualLogSource Logger { get; }
        protected ConfigFile Config { get; }

        protected BaseUnityPlugin()
        {
            BepInPlugin info = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            Logger = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine("BepInEx", "config", info.GUID + ".cfg"));
        }
    }
}

namespace BepInEx.Configuration
{
    public class ConfigEntry<T>
    {
        public T Value { get; set; }
    }

    public class ConfigFile
    {
        private readonly string path;

        public ConfigFile(string path)
        {
            this.path = path;
        }

        // The value is "key = value" under "[section]" in the file when it is there, else the default.
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            ConfigEntry<T> entrada = new ConfigEntry<T> { Value = defaultValue };
            if (!File.Exists(path)) return entrada;

            string secao = "";
            foreach (string bruta in File.ReadAllLines(path))
            {
                string linha = bruta.Trim();
                if (linha.StartsWith("[") && linha.EndsWith("]")) secao = linha.Substring(1, linha.Length - 2).Trim();
                int igual = linha.IndexOf('=');
                if (secao != section || igual <= 0 || linha.StartsWith("#") || linha.Substring(0, igual).Trim() != key) continue;
                entrada.Value = (T)Convert.ChangeType(linha.Substring(igual + 1).Trim(), typeof(T), CultureInfo.InvariantCulture);
            }
            return entrada;
        }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        private readonly string sourceName;

        public ManualLogSource(string sourceName)
        {
            this.sourceName = sourceName;
        }

        /// <summary>
        /// Writes straight to the console, while BepInEx sends log entries through its log
        /// listeners.
        /// </summary>
        public void LogInfo(object data)
        {
            System.Console.WriteLine("[Info   :" + sourceName + "] " + data);
        }
    }
}
