/*
 * Builds the "Spawn As" panel: a searchable list with one row per character body, where each row's
 * button asks for the selected player to be turned into that body. A coroutine creates the rows in
 * batches across frames, sorted by localized name. It records each row in a dictionary that the
 * search handler walks to show or hide rows. Search input is ignored until every row exists.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Aerolt.Classes;
using Aerolt.Messages;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using UniverseLib;
using UniverseLib.UI;
using UniverseLib.UI.Models;
using UniverseLib.UI.Widgets;

namespace Aerolt.UI.Sections
{
    public class BodySection : IAeroltSection
    {
        /// <summary>
        /// One row per body component, keyed by the component so filtering can read its name token.
        /// </summary>
        private readonly Dictionary<CharacterBody, GameObject> _rows = new();
        private GameObject _listContent;
        /// <summary>
        /// Set only after the coroutine has created every row.
        /// </summary>
        private bool _built;

        public GameObject Root { get; private set; }

        public string Title => "Spawn As";
        public bool ScrollableContent => false;

        public void Build(GameObject contentParent)
        {
            Root = UIFactory.CreateVerticalGroup(contentParent, "BodySection", false, false, true, true, 4, default,
                new Color(0.14f, 0.14f, 0.14f));
            UIFactory.SetLayoutElement(Root, flexibleWidth: 9999, flexibleHeight: 9999);

            var search = UIFactory.CreateInputField(Root, "Search", "Search bodies...");
            UIFactory.SetLayoutElement(search.Component.gameObject, minHeight: 28, flexibleWidth: 9999);
            search.OnValueChanged += FilterUpdated;

            UIFactory.CreateScrollView(Root, "List", out _listContent, out _, new Color(0.10f, 0.10f, 0.10f));
            UIFactory.SetLayoutGroup<VerticalLayoutGroup>(_listContent,
                forceHeight: false, forceWidth: false, childControlWidth: true, childControlHeight: true,
                spacing: 2, padLeft: 2, padRight: 2, padTop: 2, padBottom: 2);

            // Rows are built over several frames, so Build returns with an empty list that fills
            // in afterwards.
            RuntimeHelper.StartCoroutine(BuildRows());
        }

        private IEnumerator BuildRows()
        {
            int count = 0;

            // Sorted by localized display name so rows appear alphabetically in the current
            // language.
            foreach (var body in BodyCatalog.allBodyPrefabBodyBodyComponents
                .OrderBy(x => Language.GetString(x.baseNameToken)))
            {
                if (!body) continue;
                // A separate local per row gives each click handler its own body.
                var captured = body;

                var row = UIFactory.CreateHorizontalGroup(_listContent, "Row", false, false, true, true, 4,
                    new Vector4(2, 2, 2, 2));
                UIFactory.SetLayoutElement(row, minHeight: 30, flexibleWidth: 9999);

                // Icon
                var iconObj = UIFactory.CreateUIObject("Icon", row);
                UIFactory.SetLayoutElement(iconObj, minWidth: 24, minHeight: 24, flexibleWidth: 0, flexibleHeight: 0,
                    preferredWidth: 24, preferredHeight: 24);
                var icon = iconObj.AddComponent<Image>();
                icon.preserveAspect = true;

                var sprite = IconCache.GetBodyIcon(body);
                if (sprite) icon.sprite = sprite;

                var btn = UIFactory.CreateButton(row, "SpawnAs", Language.GetString(body.baseNameToken));

                UIFactory.SetLayoutElement(btn.Component.gameObject, minHeight: 26, flexibleWidth: 9999);

                btn.OnClick += () => SpawnAs(captured);

                _rows[body] = row;

                // After every 15 rows the coroutine waits one frame: 40 bodies, for example, are
                // built as 15, 15 and 10 over three frames.
                if (++count >= 15)
                {
                    count = 0;
                    yield return null;
                }
            }

            _built = true;
        }

        private static void SpawnAs(CharacterBody body)
        {
            var user = PlayerSelection.Selected;

            if (!user) return;

            // Looks up the prefab for the catalog body; nothing is sent if no player is selected
            // or the lookup fails.
            var bodyPrefab = BodyCatalog.FindBodyPrefab(body);

            if (!bodyPrefab) return;

            var message = new SetBodyMessage(user, bodyPrefab.GetComponent<CharacterBody>());

            // Without an active server, the message is also handled locally before it is sent. On
            // the server only SendToServer is called.
            if (!NetworkServer.active) message.Handle();
            message.SendToServer();
        }

        private void FilterUpdated(string text)
        {
            // Typing while rows are still being built is ignored.
            if (!_built) return;
            string filter = text?.ToLowerInvariant() ?? "";

            foreach (var kv in _rows)
            {
                string name = Language.GetString(kv.Key.baseNameToken).ToLowerInvariant();
                // An empty filter shows every row; otherwise a row stays visible only if its
                // lower-cased name contains the text.
                kv.Value.SetActive(string.IsNullOrEmpty(filter) || name.Contains(filter));
            }
        }

        public void OnShown() { }
    }
}
