using System;
using System.Collections.Generic;
using System.Linq;
using Aerolt.API;
using Aerolt.Enums;
using Aerolt.Helpers;
using Aerolt.UI.Sections;
using RoR2;
using UniverseLib;
using UniverseLib.Config;
using UniverseLib.UI;
using UniverseLib.UI.Models;
using UniverseLib.UI.Panels;
using UnityEngine;
using UnityEngine.UI;
using Zio;

namespace Aerolt.UI
{
    /// <summary>
    /// Initialises the UniverseLib runtime, mounts the Aerolt window and owns its
    /// visibility. The window is a standard UniverseLib panel (title bar,
    /// drag, resize and close behaviour).
    /// </summary>
    public static class AeroltUniverseUI
    {
        private const string UiId = "com.Velteria.Aerolt.UniverseUI";

        private static UIBase _uiBase;
        private static AeroltUniverseWindow _window;

        // One shared editor, created lazily so UniverseLib exists before we build it.
        private static ItemEditorWindow _itemEditor;

        /// <summary>Whether the window exists yet (i.e. UniverseLib finished initialising).</summary>
        public static bool IsReady => _uiBase != null && _window != null;

        /// <summary>The registered UIBase, or null until init completes.</summary>
        public static UIBase UiBase => _uiBase;

        /// <summary>The main window, or null until init completes.</summary>
        public static AeroltUniverseWindow Window => _window;

        /// <summary>Opens the shared item editor aimed at <paramref name="target"/>.</summary>
        public static void OpenItemEditor(IItemEditTarget target = null)
        {
            if (_uiBase == null) return;

            if (_itemEditor == null)
                _itemEditor = new ItemEditorWindow(_uiBase);

            // The editor shares the UI base with the main window. Enabling the base shows the
            // editor even while the main window stays closed.
            _uiBase.Enabled = true;
            _itemEditor.SetActive(true);
            _itemEditor.SetTarget(target ?? new PlayerInventoryTarget());
        }

        /// <summary>
        /// Initialises UniverseLib and registers the window. The window is built
        /// after init completes.
        /// </summary>
        public static void Bootstrap()
        {
            UniverseLibConfig config = new UniverseLibConfig
            {
                Force_Unlock_Mouse = true
            };

            // The 1f is UniverseLib's startup delay in seconds, and OnReady runs only after that
            // init finishes.
            Universe.Init(1f, OnReady, LogHandler, config);
        }

        private static void OnReady()
        {
            // The UI base must exist before the window, because the panel is constructed with it
            // as its owner.
            _uiBase = UniversalUI.RegisterUI(UiId, OnUpdate);

            _window = new AeroltUniverseWindow(_uiBase);

            Tools.Log(LogLevel.Information, "Aerolt UniverseLib UI ready.");

            // Hidden until toggled.
            SetVisible(false);

            // Tell the API layer the window is ready.
            AeroltAPI.NotifyReady(_window);
        }

        private static void OnUpdate()
        {
        }

        /// <summary>Whether the Aerolt window is currently open.</summary>
        public static bool IsOpen => _window != null && _window.Enabled;

        /// <summary>Flips the window between open and closed.</summary>
        public static void Toggle()
        {
            SetVisible(!IsOpen);
        }

        /// <summary>
        /// Shows or hides the window together with its UniverseLib UI base.
        /// </summary>
        public static void SetVisible(bool visible)
        {
            // Calls made before OnReady, such as the icon being clicked early, are ignored here.
            if (_uiBase == null || _window == null) return;

            // Disabling the base hides everything under it, including an open item editor.
            _uiBase.Enabled = visible;
            _window.SetActive(visible);
        }

        private static void LogHandler(string message, LogType type)
        {
            // Only LogType.Error maps to Error. Warnings, asserts and exceptions are all logged at
            // Trace.
            Tools.Log(type == LogType.Error ? LogLevel.Error : LogLevel.Trace, "[UniverseLib] " + message);
        }
    }

    /// <summary>
    /// The main Aerolt window: target selection across the top and a nav strip
    /// on the left that switches between stats, actions and monster sections. Built
    /// from UniverseLib's own widgets so the panel drags, resizes per UniverseLib
    /// defaults and closes like the rest of the framework.
    /// </summary>
    public class AeroltUniverseWindow : PanelBase
    {
        private const int PlayerButtonWidth = 100;
        private const int PlayerButtonHeight = 26;

        private readonly List<IAeroltSection> _sections = new List<IAeroltSection>();
        private readonly Dictionary<IAeroltSection, ButtonRef> _navButtons = new Dictionary<IAeroltSection, ButtonRef>();
        private readonly Dictionary<IAeroltSection, GameObject> _sectionRoots = new Dictionary<IAeroltSection, GameObject>();
        private readonly Dictionary<NetworkUser, ButtonRef> _playerButtons = new Dictionary<NetworkUser, ButtonRef>();

        private GameObject _playerBar;
        private GameObject _nav;
        private GameObject _contentArea;
        private IAeroltSection _active;
        private float _nextPlayerRefresh;

        // Held so the settings section's rebinding widget can be ticked each frame.
        private SettingsSection _settings;

        public AeroltUniverseWindow(UIBase owner) : base(owner) { }

        /// <summary>
        /// Closing goes through SetVisible so the UI base is disabled as well, which keeps IsOpen
        /// and Toggle consistent.
        /// </summary>
        protected override void OnClosePanelClicked()
        {
            AeroltUniverseUI.SetVisible(false);
        }

        public override string Name => "Aerolt";
        public override int MinWidth => 650;
        public override int MinHeight => 450;
        public override Vector2 DefaultAnchorMin => new Vector2(0.25f, 0.25f);
        public override Vector2 DefaultAnchorMax => new Vector2(0.75f, 0.75f);
        public override Vector2 DefaultPosition => new Vector2(-MinWidth / 2f, MinHeight / 2f);

        protected override void ConstructPanelContent()
        {
            // --- Target selection bar -------------------------------------------
            GameObject playerBar = UIFactory.CreateVerticalGroup(ContentRoot, "PlayerSelector", false, false, true, true, 2,
                new Vector4(4f, 2f, 4f, 2f), new Color(0.1f, 0.1f, 0.1f));
            UIFactory.SetLayoutElement(playerBar, minHeight: 32, flexibleWidth: 9999, flexibleHeight: 0);

            Text playerLabel = UIFactory.CreateLabel(playerBar, "PlayerLabel", "Target:", TextAnchor.MiddleLeft);
            UIFactory.SetLayoutElement(playerLabel.gameObject, minHeight: 18, flexibleWidth: 9999);

            _playerBar = UIFactory.CreateUIObject("PlayerGrid", playerBar);
            GridLayoutGroup grid = _playerBar.AddComponent<GridLayoutGroup>();
            grid.cellSize = new Vector2(PlayerButtonWidth, PlayerButtonHeight);
            grid.spacing = new Vector2(4f, 4f);
            grid.startCorner = GridLayoutGroup.Corner.UpperLeft;
            grid.startAxis = GridLayoutGroup.Axis.Horizontal;
            grid.childAlignment = TextAnchor.UpperLeft;
            grid.constraint = GridLayoutGroup.Constraint.Flexible;

            ContentSizeFitter fitter = _playerBar.AddComponent<ContentSizeFitter>();
            fitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            UIFactory.SetLayoutElement(_playerBar, minHeight: PlayerButtonHeight, flexibleWidth: 9999);

            // This needs _playerBar from above, and it runs before the nav and content area exist.
            RefreshPlayerButtons();

            // --- Nav + content body ---------------------------------------------
            GameObject body = UIFactory.CreateHorizontalGroup(ContentRoot, "Body", false, true, true, true, 4,
                new Vector4(4f, 4f, 4f, 4f), new Color(0.12f, 0.12f, 0.12f));
            UIFactory.SetLayoutElement(body, flexibleWidth: 9999, flexibleHeight: 9999);

            GameObject navScroll = UIFactory.CreateScrollView(body, "NavScroll", out _nav, out _, new Color(0.08f, 0.08f, 0.08f));
            UIFactory.SetLayoutElement(navScroll, minWidth: 150, flexibleWidth: 0, flexibleHeight: 9999);
            UIFactory.SetLayoutGroup<VerticalLayoutGroup>(_nav, forceWidth: false, forceHeight: false,
                childControlWidth: true, childControlHeight: true,
                spacing: 4, padTop: 4, padBottom: 4, padLeft: 4, padRight: 4);

            _contentArea = UIFactory.CreateVerticalGroup(body, "Content", true, true, true, true, 4,
                new Vector4(6f, 6f, 6f, 6f), new Color(0.14f, 0.14f, 0.14f));
            UIFactory.SetLayoutElement(_contentArea, flexibleWidth: 9999, flexibleHeight: 9999);

            // --- Sections --------------------------------------------------------
            RegisterSection(new PlayerSection());
            RegisterSection(new BodyStatsSection());
            RegisterSection(new ItemsSection());
            RegisterSection(new EquipmentSection());
            RegisterSection(new BuffsSection());
            RegisterSection(new BodySection());
            RegisterSection(new MonsterSection());
            RegisterSection(new InteractableSection());
            RegisterSection(new TeleporterSection());
            RegisterSection(new WorldSection());
            RegisterSection(new EspSection());

            // A reference is kept so Update can call TickRebind every frame.
            _settings = new SettingsSection();
            RegisterSection(_settings);

            // Adopt sections registered before the window existed, then show the first.
            AeroltAPI.FlushPendingSections(this);

            if (_sections.Count > 0)
                SetActiveSection(_sections[0]);
        }

        /// <summary>
        /// Adds a section to the nav strip and the content area. Registering one
        /// after the window is built shows up without a full rebuild.
        /// </summary>
        public void RegisterSection(IAeroltSection section)
        {
            // Null and already-registered instances are ignored. Equal titles are still allowed
            // because the dictionaries are keyed by instance.
            if (section == null || _sections.Contains(section)) return;

            _sections.Add(section);

            ButtonRef navButton = UIFactory.CreateButton(_nav, "Nav_" + section.Title, section.Title);
            UIFactory.SetLayoutElement(navButton.Component.gameObject, minHeight: 30, flexibleWidth: 9999);
            navButton.OnClick += () => SetActiveSection(section);
            _navButtons[section] = navButton;

            GameObject root;
            // A scrollable section builds into the scroll view's inner object, and the scroll view
            // is what gets toggled. Otherwise the section builds into _contentArea and must set
            // Root during Build, because it is deactivated right below.
            if (section.ScrollableContent)
            {
                GameObject scroll = UIFactory.CreateScrollView(_contentArea, "Scroll_" + section.Title, out GameObject inner, out _,
                    new Color(0.14f, 0.14f, 0.14f));
                UIFactory.SetLayoutElement(scroll, flexibleWidth: 9999, flexibleHeight: 9999);
                section.Build(inner);
                root = scroll;
            }
            else
            {
                section.Build(_contentArea);
                root = section.Root;
            }

            _sectionRoots[section] = root;
            // Every root starts hidden, and only SetActiveSection shows one at a time.
            root.SetActive(false);

            // The first section registered is shown automatically, whether it was added during
            // construction or later.
            if (_active == null)
                SetActiveSection(section);
        }

        public override void Update()
        {
            base.Update();

            // Ticks the settings section's key-rebinding widget.
            _settings?.TickRebind();

            // Refreshes are throttled to once per second of unscaled time, so they continue while
            // timeScale is 0. For example, a refresh at 10.0 schedules the next for 11.0.
            if (Time.unscaledTime < _nextPlayerRefresh) return;
            _nextPlayerRefresh = Time.unscaledTime + 1f;
            RefreshPlayerButtons();
        }

        // --- Player selector --------------------------------------------------

        /// <summary>Adds a button per player and drops buttons for players who left.</summary>
        private void RefreshPlayerButtons()
        {
            IReadOnlyList<NetworkUser> players = PlayerSelection.GetPlayers();

            // Remove buttons for players no longer present.
            List<NetworkUser> stale = new List<NetworkUser>();
            foreach (KeyValuePair<NetworkUser, ButtonRef> kvp in _playerButtons)
            {
                // Unity's bool conversion catches destroyed NetworkUser objects, not just null
                // ones.
                if (!kvp.Key || !players.Contains(kvp.Key))
                    stale.Add(kvp.Key);
            }

            foreach (NetworkUser gone in stale)
            {
                if (_playerButtons[gone]?.Component)
                    UnityEngine.Object.Destroy(_playerButtons[gone].Component.gameObject);

                _playerButtons.Remove(gone);
            }

            // Add buttons for new players.
            foreach (NetworkUser user in players)
            {
                if (!user || _playerButtons.ContainsKey(user)) continue;

                NetworkUser captured = user;
                // The button object name uses the user's id, while the label shows the display
                // name.
                ButtonRef button = UIFactory.CreateButton(_playerBar, $"Player_{user.id}", GetPlayerName(user));
                button.OnClick += () => PlayerSelection.Select(captured);
                _playerButtons[user] = button;
            }

            // Recolour so the selected player is obvious.
            foreach (KeyValuePair<NetworkUser, ButtonRef> kvp in _playerButtons)
            {
                // Buttons whose user or component has been destroyed are skipped.
                if (!kvp.Key || !kvp.Value?.Component) continue;

                // The label is re-set on every refresh, so a name change shows within a second. An
                // empty name shows as "Player".
                kvp.Value.ButtonText.text = GetPlayerName(kvp.Key);

                // The highlight only updates here, so a new selection may take up to a second to
                // appear.
                bool selected = kvp.Key == PlayerSelection.Selected;
                RuntimeHelper.SetColorBlock(kvp.Value.Component,
                    selected ? new Color(0.3f, 0.45f, 0.32f) : new Color(0.2f, 0.2f, 0.2f));
            }
        }

        private static string GetPlayerName(NetworkUser user)
        {
            return user && !string.IsNullOrEmpty(user.userName) ? user.userName : "Player";
        }

        // --- Sections ---------------------------------------------------------

        private void SetActiveSection(IAeroltSection section)
        {
            // Clicking the active section again does not fire OnShown a second time.
            if (_active == section) return;

            if (_active != null && _sectionRoots.TryGetValue(_active, out GameObject previousRoot))
                previousRoot.SetActive(false);

            _active = section;

            if (_sectionRoots.TryGetValue(section, out GameObject nextRoot))
                nextRoot.SetActive(true);

            // OnShown runs after the root is active, so the section's objects are visible when it
            // runs.
            section.OnShown();

            // Highlight the active nav button.
            foreach (KeyValuePair<IAeroltSection, ButtonRef> kvp in _navButtons)
            {
                bool active = kvp.Key == section;
                RuntimeHelper.SetColorBlock(kvp.Value.Component,
                    active ? new Color(0.3f, 0.45f, 0.32f) : new Color(0.2f, 0.2f, 0.2f));
            }
        }
    }
}
