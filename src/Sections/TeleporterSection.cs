/*
 * Builds the teleporter page: buttons for stage actions and portal spawns, then a searchable,
 * scrollable list with one button per scene in the catalog. Most actions only send a message to
 * the server and post a local chat confirmation right away. Add Mountain instead acts directly on
 * the local teleporter instance. Scene buttons are kept in a dictionary keyed by SceneDef so the
 * search box can show or hide them by name.
 */
using System.Collections.Generic;
using System.Linq;
using Aerolt.Messages;
using BepInEx;
using RoR2;
using UnityEngine;
using UnityEngine.UI;
using UniverseLib.UI;
using UniverseLib.UI.Models;
using UniverseLib.UI.Widgets;

namespace Aerolt.UI.Sections
{
    public class TeleporterSection : IAeroltSection
    {
        /// <summary>
        /// Filled once by BuildSceneButtons. FilterUpdated switches these objects' active state and
        /// never adds or removes entries.
        /// </summary>
        private readonly Dictionary<SceneDef, GameObject> _sceneButtons = new();
        /// <summary>
        /// Set at the end of Build, so FilterUpdated ignores input that arrives before the list
        /// exists.
        /// </summary>
        private bool _built;

        public string Title => "Teleporter";

        public GameObject Root { get; private set; } = null!;

        public bool ScrollableContent => false; // we have our own inner scroll area for the scene list

        public void Build(GameObject contentParent)
        {
            Root = UIFactory.CreateVerticalGroup(
                contentParent, "TeleporterSection",
                false, false, true, true,
                spacing: 4,
                bgColor: new Color(0.14f, 0.14f, 0.14f));
            // Flexible height lets the page fill the content area, which leaves room for the inner
            // scroll view.
            UIFactory.SetLayoutElement(Root, flexibleWidth: 9999, flexibleHeight: 9999);

            // Action row: Charge / Skip / Mountain
            var actionRow = UIFactory.CreateHorizontalGroup(Root, "Actions", false, false, true, true, 4);
            UIFactory.SetLayoutElement(actionRow, minHeight: 30, flexibleWidth: 9999, flexibleHeight: 0);
            AddAction(actionRow, "Charge TP", InstaTeleporter);
            AddAction(actionRow, "Skip Stage", SkipStage);
            AddAction(actionRow, "Add Mountain", AddMountain);

            // Portal row
            var portalRow = UIFactory.CreateHorizontalGroup(Root, "Portals", false, false, true, true, 4);
            UIFactory.SetLayoutElement(portalRow, minHeight: 30, flexibleWidth: 9999, flexibleHeight: 0);
            AddAction(portalRow, "Gold", () => SpawnPortals("gold"));
            AddAction(portalRow, "Newt", () => SpawnPortals("newt"));
            AddAction(portalRow, "Blue", () => SpawnPortals("blue"));
            AddAction(portalRow, "Void", () => SpawnPortals("void"));
            AddAction(portalRow, "All",  () => SpawnPortals("all"));

            // Search box
            var search = UIFactory.CreateInputField(Root, "SceneSearch", "Search scenes...");
            UIFactory.SetLayoutElement(search.Component.gameObject, minHeight: 28, flexibleWidth: 9999);
            // Fires on each edit of the field, and the whole list is filtered again each time.
            search.OnValueChanged += FilterUpdated;

            // Scene list inside its own scroll view
            var sceneList = UIFactory.CreateScrollView(Root, "SceneList",
                out var sceneContent, out _,
                new Color(0.1f, 0.1f, 0.1f));
            UIFactory.SetLayoutElement(sceneList, flexibleWidth: 9999, flexibleHeight: 9999);
            UIFactory.SetLayoutGroup<VerticalLayoutGroup>(sceneContent,
                forceWidth: false, forceHeight: false,
                childControlWidth: true, childControlHeight: true,
                spacing: 2, padTop: 2, padBottom: 2, padLeft: 2, padRight: 2);

            BuildSceneButtons(sceneContent);
            _built = true;
        }

        private void BuildSceneButtons(GameObject listContent)
        {
            // Ordering by sceneType descending groups scenes of one type together.
            // OrderByDescending is stable, so order within a type follows the catalog.
            var scenes = SceneCatalog.allSceneDefs.OrderByDescending(x => x.sceneType);
            foreach (var scene in scenes)
            {
                // Unity truthiness skips null or destroyed entries.
                if (!scene) continue;
                // Uses the localized name when a token exists, and the internal cachedName
                // otherwise. FilterUpdated repeats this rule so searches match the text shown on
                // the buttons.
                string display = !string.IsNullOrEmpty(scene.nameToken)
                    ? Language.GetString(scene.nameToken)
                    : scene.cachedName;

                var captured = scene;
                var btn = UIFactory.CreateButton(listContent, $"Scene_{scene.cachedName}", display);
                UIFactory.SetLayoutElement(btn.Component.gameObject, minHeight: 26, flexibleWidth: 9999);
                btn.OnClick += () => SetScene(captured);

                // Indexer assignment rather than Add, so a repeated SceneDef replaces the stored
                // object instead of throwing.
                _sceneButtons[scene] = btn.Component.gameObject;
            }
        }

        public void OnShown()
        {
            // nothing special — list is static
        }

        // Actions
        private static void AddAction(GameObject parent, string label, System.Action onClick)
        {
            var btn = UIFactory.CreateButton(parent, $"Action_{label}", label);
            UIFactory.SetLayoutElement(btn.Component.gameObject, minHeight: 28, flexibleWidth: 9999);
            btn.OnClick += onClick;
        }

        private static void SetScene(SceneDef scene)
        {
            // Only the sceneDefIndex travels in the message.
            new SceneChangeMessage(scene.sceneDefIndex).SendToServer();
        }

        private static void InstaTeleporter()
        {
            new TeleporterChargeMessage().SendToServer();
            // The chat line is local and posted as soon as the message is sent, not when the
            // server acts on it.
            Chat.AddMessage("<color=yellow>Charged teleporter</color>");
        }

        private static void SkipStage()
        {
            // Same message type as SetScene, but built without a scene index.
            new SceneChangeMessage().SendToServer();
            Chat.AddMessage("<color=yellow>Skipping Stage</color>");
        }

        private static void AddMountain()
        {
            // No message is sent here. With no teleporter instance in the current stage, nothing
            // happens and no chat line appears.
            if (TeleporterInteraction.instance)
            {
                TeleporterInteraction.instance.AddShrineStack();
                Chat.AddMessage("<color=yellow>Added Mountain stack</color>");
            }
        }

        private static void SpawnPortals(string portal)
        {
            // The key string is passed through unchanged and is one of the five literals used by
            // the portal row.
            new PortalSpawnMessage(portal).SendToServer();
        }

        // Search

        private void FilterUpdated(string text)
        {
            if (!_built) return;
            // Empty or whitespace-only text shows every scene.
            if (BepInEx.Utility.IsNullOrWhiteSpace(text))
            {
                foreach (var go in _sceneButtons.Values) go.SetActive(true);
                return;
            }

            foreach (var kvp in _sceneButtons)
            {
                string display = !string.IsNullOrEmpty(kvp.Key.nameToken)
                    ? Language.GetString(kvp.Key.nameToken)
                    : kvp.Key.cachedName;
                // Case-insensitive substring test: typing "fo" shows a scene named "Forest" and
                // hides any scene whose name lacks those letters.
                kvp.Value.SetActive(display.ToLowerInvariant().Contains(text.ToLowerInvariant()));
            }
        }
    }
}
