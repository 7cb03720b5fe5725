using System.Collections.Generic;
using System.IO;
using Aerolt.Enums;
using Aerolt.Helpers;
using Aerolt.Managers;
using Aerolt.UI;
using Aerolt.UI.Sections;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using RoR2;
using UnityEngine;
using ZioConfigFile;

namespace Aerolt
{
    /// <summary>
    /// The plug-in the mod loader creates. Sets up the log, the settings, the key binds and the
    /// networking, and builds the menu once the game has loaded its content.
    /// </summary>
    [BepInPlugin("com.Velteria.Aerolt", "Aerolt", "1.0.0")]
    public class Load : BaseUnityPlugin
    {
        public static ZioConfigFile.ZioConfigFile ConfigFile;
        public static readonly Dictionary<ButtonNames, ZioConfigEntry<KeyboardShortcut>> KeyBinds = new();
        public static AssetBundle Assets;
        internal static ManualLogSource Log;

        private void Awake()
        {
            Log = Logger;
            ConfigFile = new ZioConfigFile.ZioConfigFile(RoR2Application.cloudStorage, "/Aerolt.cfg", true);
            KeyBinds[ButtonNames.OpenGUI] = ConfigFile.Bind("Keybinds", nameof(ButtonNames.OpenGUI),
                new KeyboardShortcut(KeyCode.Insert), "Opens and closes the menu.");

            AeroltIcon.Init();
            NetworkManager.Initialize();
            Colors.Init();

            using (Stream bundle = typeof(Load).Assembly.GetManifestResourceStream("Aerolt.aeroltbundle"))
                Assets = AssetBundle.LoadFromStream(bundle);

            // The window reads the catalogs when it is built, so it waits for the game's content.
            RoR2Application.onLoad += AeroltUniverseUI.Bootstrap;
        }

        private void Update()
        {
            if (KeyBinds[ButtonNames.OpenGUI].Value.IsDown()) AeroltUniverseUI.Toggle();
        }

        private void OnGUI()
        {
            AeroltIcon.Draw();
            EspSection.Draw();
        }
    }
}
