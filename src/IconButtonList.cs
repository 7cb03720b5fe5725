/*
 * Shows a searchable, scrolling list of rows, each with an icon and one named button that reports
 * its item to a click callback. Build copies the non-null items into an unfiltered list and a
 * filtered list, then starts a scroll pool with this object as its data source. The pool binds
 * rows by index into the filtered list through SetCell. Typing in the search box rebuilds the
 * filtered list and refreshes the pool. Unlike the count editor, it keeps no per-item state, and
 * duplicates stay in the list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UniverseLib.UI;
using UniverseLib.UI.Models;
using UniverseLib.UI.ObjectPool;
using UniverseLib.UI.Widgets.ScrollView;

namespace Aerolt.UI;

public class IconButtonList<T> : ICellPoolDataSource<IconButtonList<T>.Cell> where T : class
{
    public class Cell : ICell, IPooledObject
    {
        public GameObject UIRoot { get; set; } = null;
        public RectTransform Rect { get; set; } = null;
        public Image Icon = null; public Button Button = null;
        public Text ButtonText = null;
        public int BoundIndex = -1;
        /// <summary>
        /// Goes up on every SetCell, so the icon callback can tell whether this row still shows the
        /// item it was started for.
        /// </summary>
        public int Generation;
        public float DefaultHeight => 30f;
        public bool Enabled => UIRoot && UIRoot.activeSelf;
        public void Enable() => UIRoot.SetActive(true);
        public void Disable() => UIRoot.SetActive(false);
        public GameObject CreateContent(GameObject parent)
        {
            UIRoot = UIFactory.CreateHorizontalGroup(parent, "Row", false, false, true, true, 4,
                                                     new Vector4(2, 2, 2, 2), new Color(0.13f, 0.13f, 0.13f));
            Rect = UIRoot.GetComponent<RectTransform>();
            UIFactory.SetLayoutElement(UIRoot, minHeight: 30, flexibleWidth: 9999);
            GameObject iconGo = UIFactory.CreateUIObject("Icon", UIRoot, default);
            UIFactory.SetLayoutElement(iconGo, minWidth: 24, minHeight: 24, flexibleWidth: 0, flexibleHeight: 0, preferredWidth: 24, preferredHeight: 24);
            Icon = iconGo.AddComponent<Image>(); Icon.preserveAspect = true;
            var button = UIFactory.CreateButton(UIRoot, "Action", "");
            UIFactory.SetLayoutElement(button.Component.gameObject, minHeight: 26, flexibleWidth: 9999);
            Button = button.Component; ButtonText = button.ButtonText;
            return UIRoot;
        }
    }

    private readonly Func<T, string> _nameOf;
    private readonly Action<T, Image, Func<bool>> _applyIcon;
    private readonly Action<T> _onClick;
    private readonly List<T> _all = new List<T>(), _filtered = new List<T>();
    private ScrollPool<Cell> _scrollPool = null;

    public IconButtonList(Func<T, string> nameOf, Action<T, Image, Func<bool>> applyIcon, Action<T> onClick)
    { _nameOf = nameOf; _applyIcon = applyIcon; _onClick = onClick; }

    public int ItemCount => _filtered.Count;
    public void OnCellBorrowed(Cell cell)
    {
        // The listener reads BoundIndex when the click happens, not when it is added. A pooled row
        // therefore reports whatever item it currently shows.
        cell.Button.onClick.AddListener(() => {
                                            // Indexes that are unset or past the end of the
                                            // current filter result are ignored.
                                            if (cell.BoundIndex < 0 || cell.BoundIndex >= _filtered.Count) return;
                                            _onClick(_filtered[cell.BoundIndex]);
                                        });
    }
    public void SetCell(Cell cell, int index)
    {
        // An out-of-range index hides the row.
        if (index < 0 || index >= _filtered.Count) { cell.Disable(); return; }
        cell.Enable(); cell.BoundIndex = index; int generation = ++cell.Generation;
        T def = _filtered[index];
        cell.ButtonText.text = _nameOf(def);
        // Clears the old sprite first, so a recycled row does not show the previous item's icon
        // while the new one is applied.
        cell.Icon.sprite = null;
        cell.Icon.color = Color.white;
        // The callback stays true only until this cell is bound again. A late icon result can
        // check it and drop itself instead of overwriting a newer binding.
        _applyIcon(def, cell.Icon, () => cell.Generation == generation);
    }
    public GameObject Build(GameObject parent, IEnumerable<T> items)
    {
        GameObject root = UIFactory.CreateVerticalGroup(parent, "IconButtonList", false, false, true, true, 4, default, new Color(0.14f, 0.14f, 0.14f));
        UIFactory.SetLayoutElement(root, flexibleWidth: 9999, flexibleHeight: 9999);
        InputFieldRef searchField = UIFactory.CreateInputField(root, "Search", "Search...");
        UIFactory.SetLayoutElement(searchField.Component.gameObject, minHeight: 28, flexibleWidth: 9999);
        searchField.OnValueChanged += FilterUpdated;
        // Nulls are dropped. Repeated items are kept and show as separate rows.
        foreach (T def in items) if (def != null) _all.Add(def);
        _filtered.AddRange(_all);
        _scrollPool = UIFactory.CreateScrollPool<Cell>(root, "List", out GameObject scrollObj, out _, new Color(0.1f, 0.1f, 0.1f));
        UIFactory.SetLayoutElement(scrollObj, flexibleWidth: 9999, flexibleHeight: 9999);
        _scrollPool.Initialize(this); return root;
    }
    private void FilterUpdated(string text)
    {
        // The search is a case-insensitive substring match on the item's name, and null text
        // counts as an empty search. An empty search restores the full list.
        string filter = text?.ToLowerInvariant() ?? "";
        _filtered.Clear();
        if (string.IsNullOrEmpty(filter)) _filtered.AddRange(_all);
        else foreach (T item in _all) if (_nameOf(item).ToLowerInvariant().Contains(filter)) _filtered.Add(item);
        // Does nothing if Build has not run yet.
        _scrollPool?.Refresh(true, true);
    }
}
