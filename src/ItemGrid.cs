/*
 * Builds a searchable, scrollable grid of item cells whose counts come from a caller-supplied
 * getter and whose clicks are reported to a caller-supplied callback as signed amounts. Build lays
 * out the search field and grid, then creates one cell per distinct item. Refresh re-reads every
 * count, updates the labels and visibility, and re-lays out the grid so the scrollbar matches. The
 * filter and the owned-only flag meet in one visibility check, which the filter handler reuses
 * with the counts last read by Refresh. The grid never changes counts itself, so labels only
 * change when the caller calls Refresh after acting on a click.
 */
using System;
using System.Collections.Generic;
using Aerolt.Classes;
using RoR2;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UniverseLib.UI;
using UniverseLib.UI.Widgets;

namespace Aerolt.UI
{
    /// <summary>
    /// A grid of item icon cells with a filter input. Clicking a cell adds one of the item;
    /// right-clicking removes one. Cells show the current stack count.
    /// </summary>
    public class ItemGrid
    {
        /// <summary>
        /// getCount supplies the number shown on each cell, and onClick receives the item and a
        /// signed amount. With onlyOwned, cells whose count is zero or less are hidden.
        /// </summary>
        public ItemGrid(Func<ItemDef, int> getCount, Action<ItemDef, int> onClick, bool onlyOwned = false)
        {
            _getCount = getCount;
            _onClick = onClick;
            _onlyOwned = onlyOwned;
        }

        private readonly Func<ItemDef, int> _getCount;
        private readonly Action<ItemDef, int> _onClick;
        private readonly bool _onlyOwned;
        private readonly List<Cell> _cells = new();
        /// <summary>
        /// Maps each item to its cell, so an item listed twice still gets only one cell.
        /// </summary>
        private readonly Dictionary<ItemDef, Cell> _byDef = new();
        private GameObject _grid;
        private AutoSliderScrollbar _scrollbar;
        /// <summary>
        /// Lower-cased search text; empty means every cell passes the text filter.
        /// </summary>
        private string _filter = "";

        private const int IconSize = 48;
        /// <summary>
        /// Height of the name strip at the bottom of each 64x64 cell; the icon fills the 48 px
        /// above it.
        /// </summary>
        private const int NamePlateHeight = 16;
        private const int CellWidth = 64;
        private const int CellHeight = 64;

        public GameObject Build(GameObject parent, IEnumerable<ItemDef> items)
        {
            var root = UIFactory.CreateVerticalGroup(parent, "ItemGrid", false, false, true, true, 4, default,
                new Color(0.14f, 0.14f, 0.14f));

            UIFactory.SetLayoutElement(root, flexibleWidth: 9999, flexibleHeight: 9999);

            var search = UIFactory.CreateInputField(root, "Search", "Search...");

            UIFactory.SetLayoutElement(search.Component.gameObject, minHeight: 28, flexibleWidth: 9999);
            search.OnValueChanged += OnFilterChanged;

            UIFactory.CreateScrollView(root, "GridScroll", out var scrollObj, out _scrollbar, new Color(0.10f, 0.10f, 0.10f));
            _grid = scrollObj;

            // Swap the vertical layout group for a grid layout group.
            var vlg = _grid.GetComponent<VerticalLayoutGroup>();

            // LayoutGroup components cannot be stacked on one GameObject, so the scroll content's
            // vertical group is destroyed immediately, not at frame end, letting AddComponent
            // succeed on the next line.
            if (vlg) UnityEngine.Object.DestroyImmediate(vlg);

            var glg = _grid.AddComponent<GridLayoutGroup>();
            glg.cellSize = new Vector2(CellWidth, CellHeight);
            glg.spacing = new Vector2(4, 4);
            glg.padding = new RectOffset(4, 4, 4, 4);
            glg.startCorner = GridLayoutGroup.Corner.UpperLeft;
            glg.startAxis = GridLayoutGroup.Axis.Horizontal;
            glg.childAlignment = TextAnchor.UpperLeft;
            // Flexible lets the column count follow the viewport width: cells run left to right
            // and wrap when the next 64 px cell plus 4 px spacing no longer fits.
            glg.constraint = GridLayoutGroup.Constraint.Flexible;

            foreach (var def in items)
            {
                // Null definitions are skipped rather than given an empty cell.
                if (!def) continue;
                CreateCell(def);
            }

            // Fills in counts and applies the owned-only rule before the grid is first shown.
            Refresh();
            return root;
        }

        private void CreateCell(ItemDef def)
        {
            if (_byDef.ContainsKey(def)) return;

            var root = UIFactory.CreateUIObject($"Cell_{def.name}", _grid);

            // Icon
            var iconObj = UIFactory.CreateUIObject("Icon", root);
            var iconRt = iconObj.GetComponent<RectTransform>();
            iconRt.anchorMin = new Vector2(0f, 0f);
            iconRt.anchorMax = new Vector2(1f, 1f);
            // A bottom offset of 16 keeps the icon clear of the name strip, and a top offset of
            // zero lets it reach the cell's top edge.
            iconRt.offsetMin = new Vector2(0f, NamePlateHeight);
            iconRt.offsetMax = Vector2.zero;

            var icon = iconObj.AddComponent<Image>();
            icon.preserveAspect = true;
            icon.color = Color.white;
            // The icon, labels and name strip all have raycastTarget off, so pointer events reach
            // the overlay button instead.
            icon.raycastTarget = false;

            IconCache.LoadItemIcon(def, sprite =>
            {
                // The callback checks both the sprite and that the Image still exists, so it does
                // nothing if it runs after the cell is gone.
                if (sprite && icon) icon.sprite = sprite;
            });

            // Count overlay (bottom-right)
            var countText = UIFactory.CreateLabel(iconObj, "Count", "", TextAnchor.LowerRight, fontSize: 14);
            var countRt = countText.gameObject.GetComponent<RectTransform>();
            countRt.anchorMin = Vector2.zero;
            countRt.anchorMax = Vector2.one;
            countRt.offsetMin = new Vector2(0f, 0f);
            // The count is a child of the icon area and sits 2 px in from its right edge,
            // overlapping the picture's bottom-right corner.
            countRt.offsetMax = new Vector2(-2f, 0f);

            countText.fontStyle = FontStyle.Bold;
            countText.resizeTextForBestFit = false;
            // Overrides the 14 given at creation, so the count is drawn at 16, the name-strip
            // height.
            countText.fontSize = NamePlateHeight;
            countText.raycastTarget = false;

            // Name strip below icon
            var nameObj = UIFactory.CreateUIObject("NamePlate", root);
            var nameRt = nameObj.GetComponent<RectTransform>();
            nameRt.anchorMin = new Vector2(0f, 0f);
            nameRt.anchorMax = new Vector2(1f, 0f);
            nameRt.pivot = new Vector2(0.5f, 0f);
            nameRt.offsetMin = Vector2.zero;
            // The anchors are flat along the bottom edge, so offsetMax.y alone gives the strip its
            // 16 px height.
            nameRt.offsetMax = new Vector2(0f, NamePlateHeight);

            var nameBg = nameObj.AddComponent<Image>();
            nameBg.color = new Color(0f, 0f, 0f, 0.6f);
            nameBg.raycastTarget = false;

            var name = UIFactory.CreateLabel(nameObj, "Name", Language.GetString(def.nameToken),
                TextAnchor.MiddleCenter, fontSize: 14);
            var nameTextRt = name.gameObject.GetComponent<RectTransform>();
            nameTextRt.anchorMin = Vector2.zero;
            nameTextRt.anchorMax = Vector2.one;
            nameTextRt.offsetMin = new Vector2(1f, 0f);
            nameTextRt.offsetMax = new Vector2(-1f, 0f);

            name.fontSize = 10;
            // Best fit shrinks long localized names between 11 and 6 so they wrap inside the
            // strip; text that still does not fit is truncated.
            name.resizeTextForBestFit = true;
            name.resizeTextMinSize = 6;
            name.resizeTextMaxSize = 11;
            name.horizontalOverflow = HorizontalWrapMode.Wrap;
            name.verticalOverflow = VerticalWrapMode.Truncate;
            name.raycastTarget = false;

            // Clickable overlay (added last so it receives events first)
            var btn = UIFactory.CreateButton(root, "ClickArea", "");
            var btnRt = btn.Component.gameObject.GetComponent<RectTransform>();
            btnRt.anchorMin = Vector2.zero;
            btnRt.anchorMax = Vector2.one;
            btnRt.offsetMin = Vector2.zero;
            btnRt.offsetMax = Vector2.zero;

            var btnImage = btn.Component.gameObject.GetComponent<Image>();

            // Fully transparent so the icon shows through, while the Image still catches pointer
            // events.
            if (btnImage) btnImage.color = new Color(1f, 1f, 1f, 0f);

            var cell = new Cell { Def = def, Root = root, Icon = icon, CountText = countText };

            // Left click asks for 1 more, or 5 while either Shift key is held; the amount is only
            // passed out, never applied here.
            btn.OnClick += () => _onClick(cell.Def, Shift() ? 5 : 1);

            // Right click mirrors this with -1 or -5.
            AddRightClick(btn.Component.gameObject, () => _onClick(cell.Def, Shift() ? -5 : -1));

            _cells.Add(cell);
            _byDef[def] = cell;
        }

        private static void AddRightClick(GameObject target, Action onRightClick)
        {
            var trigger = target.AddComponent<EventTrigger>();
            var entry = new EventTrigger.Entry { eventID = EventTriggerType.PointerClick };
            entry.callback.AddListener(data =>
            {
                // The trigger hears every pointer click, so only the right button is forwarded;
                // left clicks are handled by the Button itself.
                if (data is PointerEventData ped && ped.button == PointerEventData.InputButton.Right)
                    onRightClick();
            });
            trigger.triggers.Add(entry);
        }

        private static bool Shift() => Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);

        public void Refresh()
        {
            foreach (var cell in _cells)
            {
                cell.Count = _getCount(cell.Def);
                // A count of zero or below leaves the label blank instead of showing 0.
                cell.CountText.text = cell.Count > 0 ? cell.Count.ToString() : "";
                ApplyVisibility(cell);
            }

            UpdateScrollbar();
        }

        private void UpdateScrollbar()
        {
            // Returns early when called before Build has created the grid and scrollbar.
            if (_grid == null || _scrollbar == null) return;

            var rt = _grid.GetComponent<RectTransform>();

            // Forces the grid to recompute its size now, after cells were shown or hidden, so the
            // handle is sized against the new content height.
            if (rt) LayoutRebuilder.ForceRebuildLayoutImmediate(rt);

            _scrollbar.UpdateSliderHandle();
        }

        private void OnFilterChanged(string text)
        {
            // Null input becomes empty, which shows every cell the owned-only rule allows.
            _filter = text?.ToLowerInvariant() ?? "";

            // Uses the counts stored by the last Refresh; counts are not re-read while typing.
            foreach (var cell in _cells) ApplyVisibility(cell);

            UpdateScrollbar();
        }

        private void ApplyVisibility(Cell cell)
        {
            bool matches = string.IsNullOrEmpty(_filter) ||
                           (Language.GetString(cell.Def.nameToken).ToLowerInvariant().Contains(_filter));
            bool ownedOk = !_onlyOwned || cell.Count > 0;
            cell.Root.SetActive(matches && ownedOk);
        }

        /// <summary>
        /// Count holds the value read in the last Refresh, and the owned-only check uses it.
        /// </summary>
        private class Cell
        {
            public ItemDef Def;
            public GameObject Root;
            public Image Icon;
            public Text CountText;
            public int Count;
        }
    }
}
