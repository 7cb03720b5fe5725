using BepInEx;
using Aerolt.UI.Sections;
using UnityEngine;
using ZioConfigFile;

namespace Aerolt.UI
{
    /// <summary>
    /// Clickable Aerolt logo shown in the top-left of the game window. Draws
    /// through IMGUI with a plain style and falls back to a text button when the
    /// logo asset is missing. Clicking it toggles the menu by calling
    /// <see cref="AeroltUniverseUI.Toggle"/> directly.
    /// </summary>
    public static class AeroltIcon
    {
        private const int Size = 48;
        private const int Margin = 8;

        private static Texture _logo;
        private static bool _loaded;

        /// <summary>Persisted show/hide — defaults to visible.</summary>
        public static ZioConfigEntry<bool> ShowIcon;

        /// <summary>Registers the show/hide setting once.</summary>
        public static void Init()
        {
            // Binding again would create a second entry, so this returns once ShowIcon has been
            // set.
            if (ShowIcon != null) return;

            ShowIcon = Load.ConfigFile.Bind("General", "Show Menu Icon", true,
                "Show the clickable Aerolt logo in the top-left corner. The menu can still be opened with its keybind.");
        }

        /// <summary>
        /// Draws the icon; call from OnGUI. Returns without drawing anything when the
        /// setting is off. Clicking it opens or closes the menu.
        /// </summary>
        public static void Draw()
        {
            // A null ShowIcon, meaning Init has not run yet, still draws the icon, which matches
            // the default of true.
            if (ShowIcon != null && !ShowIcon.Value) return;

            if (!_loaded)
            {
                // The flag is set before the lookup, so a missing asset is tried only once. Every
                // later frame then uses the text button.
                _loaded = true;

                // The logo is stored as a Sprite; draw its texture.
                Sprite sprite = Load.Assets ? Load.Assets.LoadAsset<Sprite>("NewLogo") : null;
                if (sprite) _logo = sprite.texture;
            }

            Rect rect = new Rect(Margin, Margin, Size, Size);

            // GUIStyle.none is a plain style — no skin background — so the logo draws
            // flat and free of whatever GUI.skin happens to be active.
            bool clicked = _logo
                ? GUI.Button(rect, _logo, GUIStyle.none)
                : GUI.Button(rect, "Aerolt");

            // This has no effect until UniverseLib has finished initialising, because SetVisible
            // returns early before then.
            if (clicked) AeroltUniverseUI.Toggle();
        }
    }
}
