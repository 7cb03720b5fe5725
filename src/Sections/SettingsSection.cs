/*
 * Builds the settings page of the menu as one vertical group with three blocks: general toggles,
 * one rebind row per configured keybind, and RGB sliders for each ESP color. Each control writes
 * straight into its config entry or into NetworkManager.HostOnly. Build must run before OnShown or
 * TickRebind have anything to act on. The host-only toggle is kept in step with NetworkManager in
 * both directions, and the _suppress flag marks updates made by the code itself so the toggle's
 * listener does not write them back. Rebinding takes two steps: clicking a row arms a pending
 * target, and TickRebind, called repeatedly, finishes it on the next key press.
 */
using Aerolt.Enums;
using Aerolt.Helpers;
using Aerolt.Managers;
using BepInEx.Configuration;
using UnityEngine;
using UnityEngine.UI;
using UniverseLib.UI;
using UniverseLib.UI.Models;


namespace Aerolt.UI.Sections
{
    public class SettingsSection : IAeroltSection
    {
        public string Title => "Settings";

        public GameObject Root { get; private set; } = null!;

        /// <summary>
        /// Null until BuildGeneral creates it. The Unity truthiness checks in OnShown and
        /// OnHostOnlyChangedExternally cover calls made before that or after the toggle is
        /// destroyed.
        /// </summary>
        private Toggle _hostOnly = null!;
        /// <summary>
        /// Button of the row waiting for a key; null means no rebind is pending. _rebindingName
        /// holds the matching Load.KeyBinds key and only means something while this is non-null.
        /// </summary>
        private ButtonRef? _rebinding;
        private ButtonNames _rebindingName;
        /// <summary>
        /// Set while the code itself changes a toggle. Assigning Toggle.isOn raises onValueChanged,
        /// and without this flag the listeners would push the same value back out.
        /// </summary>
        private bool _suppress;

        public void Build(GameObject contentParent)
        {
            Root = UIFactory.CreateVerticalGroup(contentParent, "SettingsSection", false, false, true, true, 6,
                new Vector4(4f, 4f, 4f, 4f), new Color(0.14f, 0.14f, 0.14f));
            UIFactory.SetLayoutElement(Root, minHeight: 10, flexibleWidth: 9999, flexibleHeight: 0);
            BuildGeneral(Root);
            BuildKeybinds(Root);
            BuildColors(Root);

            // Subscribes to a static event, so the section keeps receiving host-only changes that
            // do not come from its own toggle. Each call to Build adds another subscription.
            NetworkManager.HostOnlyChanged += OnHostOnlyChangedExternally;
        }

        public void OnShown()
        {
            // Resyncs on each show in case HostOnly changed while the page was hidden. The flag
            // keeps this refresh from writing the value back.
            _suppress = true;
            if (_hostOnly) _hostOnly.isOn = NetworkManager.HostOnly;
            _suppress = false;
        }

        // General

        private void BuildGeneral(GameObject parent)
        {
            Header(parent, "General");

            var hostOnlyObj = UIFactory.CreateToggle(parent, "HostOnly", out _hostOnly, out var togLabel);
            UIFactory.SetLayoutElement(hostOnlyObj, minHeight: 28, flexibleWidth: 9999);
            togLabel.text = "Host Only (ignore Aerolt actions from clients)";
            // The starting value is set before the listener is attached, so it does not trigger a
            // write.
            _hostOnly.isOn = NetworkManager.HostOnly;
            _hostOnly.onValueChanged.AddListener(on =>
            {
                if (_suppress) return;
                NetworkManager.HostOnly = on;
            });

            var showIconObj = UIFactory.CreateToggle(parent, "ShowIcon", out var showIcon, out var showIconLabel);
            UIFactory.SetLayoutElement(showIconObj, minHeight: 28, flexibleWidth: 9999);
            showIconLabel.text = "Show menu icon (top-left logo)";
            showIcon.isOn = AeroltIcon.ShowIcon.Value;
            showIcon.onValueChanged.AddListener(on =>
            {
                if (_suppress) return;
                AeroltIcon.ShowIcon.Value = on;
            });
        }

        private void OnHostOnlyChangedExternally(bool value)
        {
            // Events can arrive before BuildGeneral has run or after the toggle is destroyed, and
            // then there is nothing to update.
            if (!_hostOnly) return;
            _suppress = true;
            _hostOnly.isOn = value;
            _suppress = false;
        }

        // Keybinds: one row per ButtonNames enum member

        private void BuildKeybinds(GameObject parent)
        {
            Header(parent, "Keybinds");
            // Rows follow the dictionary's enumeration order, one per bound action.
            foreach (var kvp in Load.KeyBinds)
                BuildKeybindRow(parent, kvp.Key, kvp.Value);
        }

        private void BuildKeybindRow(GameObject parent, ButtonNames name, ZioConfigFile.ZioConfigEntry<KeyboardShortcut> entry)
        {
            var row = Row(parent);

            var label = UIFactory.CreateLabel(row, "Label", PrettyName(name), TextAnchor.MiddleLeft, supportRichText: true);
            UIFactory.SetLayoutElement(label.gameObject, minWidth: 160, flexibleWidth: 9999);

            // The button caption is the current shortcut's ToString and is the only place the
            // binding is shown.
            var btn = UIFactory.CreateButton(row, $"Rebind_{name}", entry.Value.ToString());
            UIFactory.SetLayoutElement(btn.Component.gameObject, minWidth: 140, minHeight: 28, flexibleWidth: 0);

            // Only one rebind is pending at a time; the last clicked row becomes the target that
            // TickRebind writes into, and a row left pending shows its binding again.
            btn.OnClick += () =>
            {
                // Must run before the fields below are overwritten, because it uses the previous
                // _rebindingName to restore the old row's caption from config. Clicking the same
                // row twice restores it and then arms it again.
                if (_rebinding != null) _rebinding.ButtonText!.text = Load.KeyBinds[_rebindingName].Value.ToString();
                _rebinding = btn;
                _rebindingName = name;
                btn.ButtonText.text = "Press a key...";
            };
        }

        // Colors

        private void BuildColors(GameObject parent)
        {
            Header(parent, "ESP Colors");
            foreach (var kvp in Colors.GlobalColors)
                BuildColorRow(parent, kvp.Key, kvp.Value);
        }

        private void BuildColorRow(GameObject parent, string id, ZioConfigFile.ZioConfigEntry<Color> entry)
        {
            var row = UIFactory.CreateHorizontalGroup(parent, $"Color_{id}", false, false, true, true, 4,
                new Vector4(2f, 2f, 2f, 2f));
            UIFactory.SetLayoutElement(row, minHeight: 28, flexibleWidth: 9999);

            var label = UIFactory.CreateLabel(row, "Label", id, TextAnchor.MiddleLeft, supportRichText: true);
            UIFactory.SetLayoutElement(label.gameObject, minWidth: 150, flexibleWidth: 9999);

            var swatchGO = UIFactory.CreateUIObject("Swatch", row);
            UIFactory.SetLayoutElement(swatchGO, minWidth: 26, minHeight: 22, flexibleWidth: 0, flexibleHeight: 0,
                preferredWidth: 26, preferredHeight: 22);
            var swatch = swatchGO.AddComponent<Image>();
            // The swatch previews the stored color and is repainted by Apply.
            swatch.color = entry.Value;

            // Three sliders: R, G, B
            var r = MakeChannel("R", entry.Value.r);
            var g = MakeChannel("G", entry.Value.g);
            var b = MakeChannel("B", entry.Value.b);

            // Handles a change on any channel by rebuilding the whole color from all three sliders
            // and keeping the stored alpha. For example, sliders at 1, 0.5 and 0 with alpha 0.8
            // give Color(1, 0.5, 0, 0.8). The changed value passed in is ignored.
            void Apply(float _)
            {
                var color = new Color(r.value, g.value, b.value, entry.Value.a);
                entry.Value = color;
                swatch.color = color;
            }
            // Listeners are added after MakeChannel has set each slider's starting value, so
            // building the row does not write to config.
            r.onValueChanged.AddListener(Apply);
            g.onValueChanged.AddListener(Apply);
            b.onValueChanged.AddListener(Apply);

            // A local function, which can be called above its declaration. Each call appends a
            // labelled slider group to the row, so R, G and B appear after the swatch in call
            // order.
            Slider MakeChannel(string channel, float value)
            {
                var group = UIFactory.CreateVerticalGroup(row, $"Ch_{channel}", false, false, true, true, 0);
                UIFactory.SetLayoutElement(group, minWidth: 70, flexibleWidth: 0);

                var channelLabel = UIFactory.CreateLabel(group, "L", channel, TextAnchor.MiddleCenter, supportRichText: true);
                UIFactory.SetLayoutElement(channelLabel.gameObject, minHeight: 12, flexibleWidth: 9999);

                UIFactory.CreateSlider(group, "S", out var slider);
                UIFactory.SetLayoutElement(slider.gameObject, minHeight: 14, minWidth: 60, flexibleWidth: 9999);
                // The 0 to 1 range matches Unity Color channels, so slider values go into the
                // Color unchanged.
                slider.minValue = 0f;
                slider.maxValue = 1f;
                slider.value = value;
                return slider;
            }
        }

        // Rebind listener

        public void TickRebind()
        {
            // Returns at once while nothing is armed or no key went down this frame, so the enum
            // scan below only runs on a key press.
            if (_rebinding == null) return;
            if (!Input.anyKeyDown) return;

            // Accept the first keydown, ignoring the left and right mouse buttons.
            foreach (KeyCode key in System.Enum.GetValues(typeof(KeyCode)))
            {
                if (!Input.GetKeyDown(key)) continue;
                // Skipping the two main mouse buttons keeps the clicks that work the menu from
                // becoming a binding. If only those were pressed, the loop ends and the rebind
                // stays pending.
                if (key == KeyCode.Mouse0 || key == KeyCode.Mouse1)
                    continue;
                var entry = Load.KeyBinds[_rebindingName];
                // Stores a shortcut with this single key and no modifiers. When several keys go
                // down in the same frame, the first matching KeyCode in enum order wins.
                entry.Value = new KeyboardShortcut(key);
                _rebinding!.ButtonText!.text = entry.Value.ToString();
                // Clearing the target ends the rebind, so later key presses are ignored until
                // another row is clicked.
                _rebinding = null;
                break;
            }
        }

        // Helpers

        private static string PrettyName(ButtonNames name) => name switch
        {
            ButtonNames.OpenGUI => "Open Menu",
            _ => name.ToString()
        };

        private static void Header(GameObject parent, string text)
        {
            var label = UIFactory.CreateLabel(parent, "Header", text, TextAnchor.MiddleLeft, supportRichText: true);
            UIFactory.SetLayoutElement(label.gameObject, minHeight: 24, flexibleWidth: 9999);
            label.fontStyle = FontStyle.Bold;
        }

        private static GameObject Row(GameObject parent)
        {
            var row = UIFactory.CreateHorizontalGroup(parent, "Row", false, false, true, true, 4);
            UIFactory.SetLayoutElement(row, minHeight: 30, flexibleWidth: 9999, flexibleHeight: 0);
            return row;
        }
    }
}
