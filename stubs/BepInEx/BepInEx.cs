// Stand-in for BepInEx, the mod loader, which no registry serves: the plug-in base class with its
// logger, the plug-in attribute and the keyboard shortcut that settings bind. Only what is called.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version) => this.Name = Name;

        public string Name { get; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin() =>
            Logger = new ManualLogSource(GetType().GetCustomAttribute<BepInPlugin>()?.Name ?? GetType().Name);

        protected ManualLogSource Logger { get; }
    }

    public static class Utility
    {
        public static bool IsNullOrWhiteSpace(string self) => string.IsNullOrWhiteSpace(self);
    }
}

namespace BepInEx.Logging
{
    /// <summary>Prints each line to the console with its level and source.</summary>
    public class ManualLogSource
    {
        private readonly string _sourceName;

        public ManualLogSource(string sourceName) => _sourceName = sourceName;

        public void LogDebug(object data) => Write("Debug", data);
        public void LogInfo(object data) => Write("Info", data);
        public void LogWarning(object data) => Write("Warning", data);
        public void LogError(object data) => Write("Error", data);

        private void Write(string level, object data) => Console.WriteLine($"[{level}: {_sourceName}] {data}");
    }
}

namespace BepInEx.Configuration
{
    /// <summary>A main key and the modifiers held with it, written "MainKey + Modifier".</summary>
    public struct KeyboardShortcut
    {
        private readonly KeyCode[] _modifiers;

        public KeyboardShortcut(KeyCode mainKey, params KeyCode[] modifiers)
        {
            MainKey = mainKey;
            _modifiers = modifiers;
        }

        public KeyCode MainKey { get; }
        public IEnumerable<KeyCode> Modifiers => _modifiers ?? Enumerable.Empty<KeyCode>();

        /// <summary>True in the frame the main key goes down while every modifier is held.</summary>
        public bool IsDown() => MainKey != KeyCode.None && Input.GetKeyDown(MainKey) && Modifiers.All(Input.GetKey);

        public override string ToString() => string.Join(" + ", new[] { MainKey }.Concat(Modifiers));

        public static KeyboardShortcut Deserialize(string str)
        {
            KeyCode[] keys = str.Split('+').Select(k => (KeyCode)Enum.Parse(typeof(KeyCode), k.Trim())).ToArray();
            return new KeyboardShortcut(keys[0], keys.Skip(1).ToArray());
        }
    }
}
