/*
 * Implements an item editor window with two grids, both built over ContentManager._itemDefs. They
 * read counts from and send changes to a swappable edit target. One target works on the selected
 * player's inventory and sends new absolute counts to the server. The other edits a plain
 * dictionary. The grid callbacks read _target each time they run, so SetTarget switches what both
 * grids show and change without rebuilding them. Each change goes through Adjust, which updates
 * the target and then refreshes both grids.
 */
using RoR2;
using RoR2.ContentManagement;
using UnityEngine;
using UnityEngine.UI;
using UniverseLib.UI;
using UniverseLib.UI.Panels;
using Aerolt.Messages;
using System.Collections.Generic;

namespace Aerolt.UI;

public class PlayerInventoryTarget : IItemEditTarget
{
    public string RightLabel => "Player Inventory";
    /// <summary>
    /// Returns 0 when no inventory can be found.
    /// </summary>
    public int GetCount(ItemDef def) { Inventory inventory = GetInventory(); return inventory ? inventory.GetItemCountEffective(def) : 0; }
    public void Adjust(ItemDef def, int amount)
    {
        Inventory inventory = GetInventory(); if (!inventory || amount == 0) return;
        // Works out an absolute count from the current effective count and clamps it at 0. For
        // example, 2 with -5 gives 0. That absolute value is what the message carries.
        int current = inventory.GetItemCountEffective(def); int newCount = Mathf.Max(0, current + amount);
        // Stops when the clamp leaves the count the same, for example when removing an item the
        // player does not have.
        if (newCount == current) return;
        new SetItemCountMessage(inventory, new Dictionary<ItemDef, int> { { def, newCount } }).SendToServer();
    }
    private static Inventory GetInventory()
    { 
        NetworkUser user = PlayerSelection.Selected;
        // Returns null if no player is selected, the player has no master, or the master has no
        // inventory.
        if (!user || !user.master) return null; return user.master.inventory ? user.master.inventory : null; }
}

public class DictionaryItemTarget : IItemEditTarget
{
    private readonly Dictionary<ItemDef, int> _items;
    public DictionaryItemTarget(Dictionary<ItemDef, int> items, string rightLabel) 
    { 
        _items = items; RightLabel = rightLabel; 
    }
    public string RightLabel { get; }
    public int GetCount(ItemDef def) => _items.TryGetValue(def, out int v) ? v : 0;
    public void Adjust(ItemDef def, int amount)
    {
        // Adjust never leaves an entry with a count of zero. Reaching zero removes the key, so the
        // dictionary keeps only positive counts that this method made.
        if (amount == 0) return; int newCount = Mathf.Max(0, GetCount(def) + amount);
        if (newCount == 0) _items.Remove(def); else _items[def] = newCount;
    }
}

public class ItemEditorWindow : PanelBase
{
    private ItemGrid _catalogGrid = null;
    private ItemGrid _inventoryGrid = null;
    private Text _rightLabel = null;
    /// <summary>
    /// Defaults to the selected player's inventory until SetTarget replaces it.
    /// </summary>
    private IItemEditTarget _target = new PlayerInventoryTarget();

    public ItemEditorWindow(UIBase owner) : base(owner) { }
    public override string Name => "Aerolt - Edit Items";
    public override int MinWidth => 760;
    public override int MinHeight => 500;
    public override Vector2 DefaultAnchorMin => new Vector2(0.2f, 0.2f);
    public override Vector2 DefaultAnchorMax => new Vector2(0.8f, 0.8f);
    /// <summary>
    /// With these minimums, this is (-380, 250).
    /// </summary>
    public override Vector2 DefaultPosition => new Vector2(-MinWidth / 2f, MinHeight / 2f);
    protected override void OnClosePanelClicked() => SetActive(false);
    public void SetTarget(IItemEditTarget target) { _target = target;
        // Before ConstructPanelContent the label does not exist yet. The new label is shown when
        // it is created, because it reads _target.RightLabel at that time.
        if (_rightLabel) _rightLabel.text = target.RightLabel;
        RefreshGrids(); 
    }

    protected override void ConstructPanelContent()
    {
        Text hint = UIFactory.CreateLabel(ContentRoot, "Hint",
                                          "Left grid: click to add (Shift +5, right-click to remove).  Right grid: current items, click to remove (Shift -5, right-click to add).");
        UIFactory.SetLayoutElement(hint.gameObject, minHeight: 20, flexibleWidth: 9999);
        hint.fontSize = 12;

        GameObject body = UIFactory.CreateHorizontalGroup(
            ContentRoot, "Body", false, true, true, true, 6,
            new Vector4(4, 4, 4, 4), new Color(0.12f, 0.12f, 0.12f));
        UIFactory.SetLayoutElement(body, flexibleWidth: 9999, flexibleHeight: 9999);

        // Left side, the Catalog
        GameObject catalogSide = UIFactory.CreateVerticalGroup(
            body, "CatalogSide", false, false, true, true, 2, new Vector4(2, 2, 2, 2), new Color(0.14f, 0.14f, 0.14f));
        UIFactory.SetLayoutElement(catalogSide, flexibleWidth: 9999, flexibleHeight: 9999);
        Text catalogLabel = UIFactory.CreateLabel(catalogSide, "CatalogLabel", "All Items", TextAnchor.MiddleCenter);
        UIFactory.SetLayoutElement(catalogLabel.gameObject, minHeight: 22, flexibleWidth: 9999);
        _catalogGrid = new ItemGrid(def => _target.GetCount(def), (def, amount) => Adjust(def, amount), false);
        _catalogGrid.Build(catalogSide, ContentManager._itemDefs);

        // Right side, Inventory
        GameObject inventorySide = UIFactory.CreateVerticalGroup(
            body, "InventorySide", false, false, true, true, 2, new Vector4(2, 2, 2, 2), new Color(0.14f, 0.14f, 0.14f));
        UIFactory.SetLayoutElement(inventorySide, flexibleWidth: 9999, flexibleHeight: 9999);
        _rightLabel = UIFactory.CreateLabel(inventorySide, "InventoryLabel", _target.RightLabel, TextAnchor.MiddleCenter);
        UIFactory.SetLayoutElement(_rightLabel.gameObject, minHeight: 22, flexibleWidth: 9999);
        // Negates the amount, so a positive amount coming from this grid lowers the target's
        // count.
        _inventoryGrid = new ItemGrid(def => _target.GetCount(def), (def, amount) => Adjust(def, -amount), true);
        _inventoryGrid.Build(inventorySide, ContentManager._itemDefs);
    }

    public void RefreshGrids() { _catalogGrid?.Refresh(); _inventoryGrid?.Refresh(); }
    /// <summary>
    /// Refreshes both grids, because one change can affect what each of them shows.
    /// </summary>
    private void Adjust(ItemDef def, int amount) { _target.Adjust(def, amount); RefreshGrids(); }
}
