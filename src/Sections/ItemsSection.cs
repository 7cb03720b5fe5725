/*
 * Builds the Items page of the menu and applies item changes to the inventory of the player picked
 * in PlayerSelection. Four buttons (give all, give random, clear, open the editor) and an ItemGrid
 * all end in a SetItemCountMessage sent to the server. Each message carries target counts, so
 * every caller first reads the current effective count and adds to it. The grid reads counts
 * through GetCount and reports clicks through Adjust, and it is refreshed after every change and
 * whenever the page is shown.
 */
using System.Collections.Generic;
using System.Linq;
using Aerolt.Classes;
using Aerolt.Messages;
using RoR2;
using RoR2.ContentManagement;
using UniverseLib.UI;
using UnityEngine;

namespace Aerolt.UI.Sections;

public class ItemsSection : IAeroltSection
{
    private ItemGrid? _grid;

    public GameObject? Root { get; private set; }
    public string Title => "Items";
    public bool ScrollableContent => false;

    public void Build(GameObject contentParent)
    {
        Root = UIFactory.CreateVerticalGroup(contentParent, "ItemsSection", false, false, true, true, 4, bgColor: new Color(0.14f, 0.14f, 0.14f));
        UIFactory.SetLayoutElement(Root, flexibleWidth: 9999, flexibleHeight: 9999);

        var actions = UIFactory.CreateHorizontalGroup(Root, "Actions", false, false, true, true, 4);
        UIFactory.SetLayoutElement(actions, minHeight: 30, flexibleWidth: 9999, flexibleHeight: 0);
        AddAction(actions, "Give All", GiveAllItems);
        AddAction(actions, "Give Random", GiveRandomItems);
        AddAction(actions, "Clear", ClearInventory);
        AddAction(actions, "Edit Items", () => AeroltUniverseUI.OpenItemEditor());

        var hint = UIFactory.CreateLabel(Root, "Hint", "Click an item to give one (Shift +5, right-click to remove).");
        UIFactory.SetLayoutElement(hint.gameObject, minHeight: 18, flexibleWidth: 9999);
        hint.fontSize = 12;

        // The grid does not touch inventories itself: it asks GetCount for the number to display
        // and passes click deltas to Adjust.
        _grid = new ItemGrid(GetCount, Adjust);
        _grid.Build(Root, ContentManager._itemDefs);
    }

    public void OnShown() => _grid?.Refresh();

    private static void AddAction(GameObject parent, string label, System.Action onClick)
    {
        var btn = UIFactory.CreateButton(parent, "Action_" + label, label);
        UIFactory.SetLayoutElement(btn.Component.gameObject, minHeight: 28, flexibleWidth: 9999);
        btn.OnClick += onClick;
    }

    private static int GetCount(ItemDef def)
    {
        var inventory = GetInventory();
        // With no selected player, or one without an inventory, every item shows as zero.
        return inventory ? inventory.GetItemCountEffective(def) : 0;
    }

    private void Adjust(ItemDef def, int amount)
    {
        var inventory = GetInventory();
        // A zero delta or a missing inventory sends nothing.
        if (!inventory || amount == 0) return;

        var current = inventory.GetItemCountEffective(def);
        // The target is clamped at zero. With 2 held and a delta of -5 the target is 0; with 0
        // held and a delta of -1 the target equals the current count and the method returns early
        // without a message.
        var desired = Mathf.Max(0, current + amount);
        if (desired == current) return;

        new SetItemCountMessage(inventory, new() { { def, desired } }).SendToServer();
        _grid?.Refresh();
    }

    private void GiveAllItems()
    {
        var master = GetMaster();
        if (!master) return;

        // Every item except those in GiveAllFilteredItems is set to its current count plus one,
        // all in a single message.
        var give = ContentManager.itemDefs
            .Except(ItemHelpers.GiveAllFilteredItems)
            .ToDictionary(x => x, def => master.inventory.GetItemCountEffective(def) + 1);
        new SetItemCountMessage(master.inventory, give).SendToServer();
        _grid?.Refresh();
    }

    private void GiveRandomItems()
    {
        var master = GetMaster();
        if (!master) return;

        var give = new Dictionary<ItemDef, int>();
        // The number of draws is 0 to 99, so a click can change nothing at all.
        var rolls = UnityEngine.Random.Range(0, 100);
        for (var i = 0; i < rolls; i++)
        {
            var pickup = ItemHelpers.Chest1DropTable.GeneratePickup(RoR2Application.rng).pickupIndex;
            // Draws that are not items, such as equipment, are skipped without being redrawn.
            if (PickupCatalog.GetPickupDef(pickup)?.itemIndex is not { } itemIndex) continue;
            var def = ItemCatalog.GetItemDef(itemIndex);
            if (def == null) continue;

            // The first draw of an item seeds the entry with the held count, so the sent target is
            // absolute. Later draws of the same item add 0 to 99 each, for example 3 held plus 10
            // and 40 gives a target of 53.
            if (!give.ContainsKey(def)) give[def] = master.inventory.GetItemCountEffective(def);
            give[def] += UnityEngine.Random.Range(0, 100);
        }

        new SetItemCountMessage(master.inventory, give).SendToServer();
        _grid?.Refresh();
    }

    private void ClearInventory()
    {
        var master = GetMaster();
        if (!master) return;

        // Sets every known item, filtered ones included, to zero.
        var zero = ContentManager.itemDefs.ToDictionary(x => x, _ => 0);
        new SetItemCountMessage(master.inventory, zero).SendToServer();
        _grid?.Refresh();
    }

    private static Inventory? GetInventory()
    {
        var master = GetMaster();
        return master && master.inventory ? master.inventory : null;
    }

    /// <summary>
    /// Uses the implicit Unity bool checks, so destroyed objects count as absent just like null.
    /// </summary>
    private static CharacterMaster? GetMaster() => PlayerSelection.Selected is { } user && user && user.master ? user.master : null;
}
