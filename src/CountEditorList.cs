/*
 * Shows a searchable, scrolling list of definitions, each with a count that its minus and plus
 * buttons change. Build takes the definitions, makes an Entry for each one and fills the
 * unfiltered and filtered lists. It then hands this object to a scroll pool. The pool asks for
 * ItemCount, wires buttons through OnCellBorrowed and binds rows through SetCell, always by index
 * into the filtered list. Each button click goes back through OnDelta, which changes the Entry
 * that callers read through Entries.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UniverseLib.Runtime;
using UniverseLib.UI;
using UniverseLib.UI.Models;
using UniverseLib.UI.ObjectPool;
using UniverseLib.UI.Widgets.ScrollView;

namespace Aerolt.UI;

public class CountEditorList<T> : ICellPoolDataSource<CountEditorList<T>.Cell> where T : class
{
    /// <summary>
    /// Holds the editable count for one definition. Build creates one Entry per distinct non-null
    /// definition and keys it in the dictionary by that definition.
    /// </summary>
    public class Entry { public int Count;
                        public T Def = default(T); }
    public class Cell : ICell, IPooledObject
    {
        public GameObject UIRoot { get; set; } = null;
        public RectTransform Rect { get; set; } = null;
        public Image Icon = null; public Text NameText = null;
        public Text CountText = null; public Button Minus = null;
        public Button Plus = null;
        public int BoundIndex = -1;
        /// <summary>
        /// Goes up on every SetCell. An icon callback captured for an older binding can then see
        /// that the row now shows something else.
        /// </summary>
        public int Generation;
        public float DefaultHeight => 30f;
        public bool Enabled => UIRoot && UIRoot.activeSelf;
        public void Enable() => UIRoot.SetActive(true);
        public void Disable() => UIRoot.SetActive(false);
        public GameObject CreateContent(GameObject parent)
        {
            UIRoot = UIFactory.CreateHorizontalGroup(parent, "Row", false, false, true, true, 4, new Vector4(2, 2, 2, 2), new Color(0.13f, 0.13f, 0.13f));
            Rect = UIRoot.GetComponent<RectTransform>();
            UIFactory.SetLayoutElement(UIRoot, minHeight: 30, flexibleWidth: 9999);
            GameObject iconGo = UIFactory.CreateUIObject("Icon", UIRoot, default); UIFactory.SetLayoutElement(iconGo, minWidth: 24, minHeight: 24, flexibleWidth: 0, flexibleHeight: 0, preferredWidth: 24, preferredHeight: 24);
            Icon = iconGo.AddComponent<Image>(); Icon.preserveAspect = true;
            NameText = UIFactory.CreateLabel(UIRoot, "Name", "", TextAnchor.MiddleLeft); UIFactory.SetLayoutElement(NameText.gameObject, minWidth: 100, flexibleWidth: 9999);
            Minus = UIFactory.CreateButton(UIRoot, "Minus", "-").Component; UIFactory.SetLayoutElement(Minus.gameObject, minWidth: 28, minHeight: 26, flexibleWidth: 0);
            CountText = UIFactory.CreateLabel(UIRoot, "Count", "0", TextAnchor.MiddleCenter); UIFactory.SetLayoutElement(CountText.gameObject, minWidth: 40, flexibleWidth: 0);
            Plus = UIFactory.CreateButton(UIRoot, "Plus", "+").Component; UIFactory.SetLayoutElement(Plus.gameObject, minWidth: 28, minHeight: 26, flexibleWidth: 0);
            return UIRoot;
        }
    }

    private readonly Func<T, string> _nameOf;
    private readonly Action<Entry, Image, Func<bool>> _applyIcon;
    /// <summary>
    /// Only Build adds keys. SetCell and OnDelta index it directly, so every definition in the
    /// filtered list must have been added here by Build.
    /// </summary>
    private readonly Dictionary<T, Entry> _entries = new Dictionary<T, Entry>();
    private readonly List<T> _all = new List<T>(), _filtered = new List<T>();
    private ScrollPool<Cell> _scrollPool = null;
    private string _filter = "";

    public CountEditorList(Func<T, string> nameOf, Action<Entry, Image, Func<bool>> applyIcon)
    { _nameOf = nameOf; _applyIcon = applyIcon; }

    public IReadOnlyDictionary<T, Entry> Entries => _entries;
    public int ItemCount => _filtered.Count;

    public void OnCellBorrowed(Cell cell)
    {
        // Holding Shift makes a button step by 5 instead of 1.
        cell.Minus.onClick.AddListener(() => OnDelta(cell, Shift() ? -5 : -1));
        cell.Plus.onClick.AddListener(() => OnDelta(cell, Shift() ? 5 : 1));
    }
    public void SetCell(Cell cell, int index)
    {
        // An index outside the filtered list hides the row instead of binding it.
        if (index < 0 || index >= _filtered.Count) { cell.Disable(); return; }
        cell.Enable(); cell.BoundIndex = index; int generation = ++cell.Generation;
        T def = _filtered[index]; Entry entry = _entries[def];
        cell.NameText.text = _nameOf(def);
        cell.CountText.text = entry.Count.ToString();
        cell.Icon.sprite = null; cell.Icon.color = Color.white;
        // The callback returns true only while this cell keeps the generation taken above. If a
        // delayed icon load finishes after the row has been rebound, it can check this and leave
        // the new row's icon alone.
        _applyIcon(entry, cell.Icon, () => cell.Generation == generation);
    }
    private void OnDelta(Cell cell, int delta)
    {
        // A row that was never bound, or whose index is past a shrunken filter result, ignores the
        // click.
        if (cell.BoundIndex < 0 || cell.BoundIndex >= _filtered.Count) return;
        T def = _filtered[cell.BoundIndex]; Entry entry = _entries[def];
        // The count never goes below zero. For example, a count of 3 with Shift-minus gives Max(0,
        // 3 - 5) = 0.
        entry.Count = Mathf.Max(0, entry.Count + delta);
        cell.CountText.text = entry.Count.ToString();
    }
    private static bool Shift() => Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
    public GameObject Build(GameObject parent, IEnumerable<T> defs)
    {
        GameObject root = UIFactory.CreateVerticalGroup(parent, "CountEditor", false, false, true, true, 4, default, new Color(0.14f, 0.14f, 0.14f));
        UIFactory.SetLayoutElement(root, flexibleWidth: 9999, flexibleHeight: 9999);
        InputFieldRef searchField = UIFactory.CreateInputField(root, "Search", "Search...");
        UIFactory.SetLayoutElement(searchField.Component.gameObject, minHeight: 28, flexibleWidth: 9999);
        searchField.OnValueChanged += FilterUpdated;
        // Null definitions are skipped. A definition that appears twice keeps only its first
        // position and Entry.
        foreach (T def in defs) { if (def == null || _entries.ContainsKey(def)) continue; _entries[def] = new Entry { Def = def }; _all.Add(def); }
        _filtered.AddRange(_all);
        _scrollPool = UIFactory.CreateScrollPool<Cell>(root, "List", out GameObject scrollObj, out _, new Color(0.1f, 0.1f, 0.1f));
        UIFactory.SetLayoutElement(scrollObj, flexibleWidth: 9999, flexibleHeight: 9999);
        // This must come last, because the pool reads ItemCount and binds cells from the lists
        // filled above.
        _scrollPool.Initialize(this); return root;
    }
    /// <summary>
    /// Unknown definitions are ignored, and negative values become 0. Only the Entry changes; a
    /// visible row's label updates when SetCell next runs.
    /// </summary>
    public void SetCount(T def, int value) { if (!_entries.TryGetValue(def, out Entry entry)) return; entry.Count = Mathf.Max(0, value); }
    public void RefreshIcons() => _scrollPool?.Refresh(true, false);
    private void FilterUpdated(string text)
    {
        // Matching is a case-insensitive substring test, and null search text counts as empty. For
        // example, "ite" matches "Item".
        _filter = text?.ToLowerInvariant() ?? "";
        _filtered.Clear();
        if (string.IsNullOrEmpty(_filter)) _filtered.AddRange(_all);
        else foreach (T def in _all) if (_nameOf(def).ToLowerInvariant().Contains(_filter)) _filtered.Add(def);
        _scrollPool?.Refresh(true, true);
    }
}
