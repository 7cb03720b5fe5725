/*
 * Lets the user view and set buff stacks on the selected player's body. The top of the panel is a
 * wrapping grid with one icon for each buff the body has, plus a stack label when it has more than
 * one. Below it are a Give button and a CountEditorList of every BuffDef sorted by name. OnShown
 * copies the body's counts into the list, refreshes its icons and redraws the grid. Give sends
 * every listed count to the server in a SetBuffCountMessage and then redraws the grid.
 */
using System.Linq;
using Aerolt.Messages;
using RoR2;
using RoR2.ContentManagement;
using UniverseLib.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Aerolt.UI.Sections;

public class BuffsSection : IAeroltSection
{
    /// <summary>
    /// Pixel width and height of each grid cell, which is also the grid's layout height.
    /// </summary>
    private const int OwnedIconSize = 40;

    private CountEditorList<BuffDef> _list;
    private GameObject _ownedGrid;

    public GameObject Root { get; private set; }

    public string Title => "Buffs";
    public bool ScrollableContent => false;

    public void Build(GameObject contentParent)
    {
        Root = UIFactory.CreateVerticalGroup(contentParent, "BuffsSection", false, false, true, true, 4,
            new Vector4(), new Color(0.14f, 0.14f, 0.14f));
        UIFactory.SetLayoutElement(Root, null, null, 9999, 9999, null, null);

        // --- Owned buffs ---
        var ownedLabel = UIFactory.CreateLabel(Root, "OwnedLabel", "Active Buffs",
            TextAnchor.MiddleLeft, default);
        UIFactory.SetLayoutElement(ownedLabel.gameObject, null, 20, 9999);
        ownedLabel.fontStyle = FontStyle.Bold;

        _ownedGrid = UIFactory.CreateUIObject("OwnedGrid", Root);
        var grid = _ownedGrid.AddComponent<GridLayoutGroup>();
        grid.cellSize = new Vector2(OwnedIconSize, OwnedIconSize);
        grid.spacing = new Vector2(4, 4);
        grid.startCorner = GridLayoutGroup.Corner.UpperLeft;
        grid.startAxis = GridLayoutGroup.Axis.Horizontal;
        grid.childAlignment = TextAnchor.UpperLeft;
        // With the Flexible constraint, cells wrap to fit the available width, and the
        // ContentSizeFitter below grows the grid's height to match the number of rows.
        grid.constraint = GridLayoutGroup.Constraint.Flexible;
        var gridFitter = _ownedGrid.AddComponent<ContentSizeFitter>();
        gridFitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
        UIFactory.SetLayoutElement(_ownedGrid, null, OwnedIconSize, 9999);

        // --- Action buttons ---
        var actionRow = UIFactory.CreateHorizontalGroup(Root, "Actions", false, false, true, true, 4);
        UIFactory.SetLayoutElement(actionRow, null, 30, 9999, 0);
        var giveButton = UIFactory.CreateButton(actionRow, "GiveBuffs", "Give");
        UIFactory.SetLayoutElement(giveButton.Component.gameObject, null, 28, 9999);

        giveButton.OnClick += GiveBuffs;

        // Rows are labelled by def name. The icon callback uses the def's sprite when it has one
        // and always tints with buffColor.
        _list = new CountEditorList<BuffDef>(
            def => def.name,
            (entry, icon, _) =>
            {
                if (entry.Def.iconSprite) icon.sprite = entry.Def.iconSprite;
                icon.color = entry.Def.buffColor;
            });
        _list.Build(Root, ContentManager.buffDefs.OrderBy(x => x.name));
    }

    public void OnShown()
    {
        // Counts are seeded from the body before the rows and the grid are redrawn, so both show
        // the selected player's state.
        SeedFromBody();
        _list.RefreshIcons();
        RebuildOwnedGrid();
    }

    private void RebuildOwnedGrid()
    {
        if (_ownedGrid == null) return;
        // Object.Destroy is deferred to the end of the frame, so the old cells can be removed
        // while the transform is being iterated.
        foreach (Transform child in _ownedGrid.transform) Object.Destroy(child.gameObject);

        var body = GetBody();
        if (!body) return;

        foreach (var def in ContentManager.buffDefs)
        {
            if (!def) continue;
            var count = body.GetBuffCount(def);
            // Only buffs the body has at least one stack of get a cell.
            if (count <= 0) continue;
            CreateOwnedCell(def, count);
        }
    }

    private void CreateOwnedCell(BuffDef def, int count)
    {
        var cell = UIFactory.CreateUIObject("Owned_" + def.name, _ownedGrid);
        var image = cell.AddComponent<Image>();
        image.preserveAspect = true;
        // Cells are display only and do not block clicks.
        image.raycastTarget = false;
        if (def.iconSprite) image.sprite = def.iconSprite;
        image.color = def.buffColor;

        // A single stack shows just the icon. Larger stacks get a bottom-right label that
        // stretches over the cell, inset 2 pixels from the right edge.
        if (count > 1)
        {
            var countText = UIFactory.CreateLabel(cell, "Count", count.ToString(), TextAnchor.LowerRight);
            var rect = countText.gameObject.GetComponent<RectTransform>();
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.offsetMin = Vector2.zero;
            rect.offsetMax = new Vector2(-2, 0);
            countText.fontStyle = FontStyle.Bold;
            countText.fontSize = 14;
            countText.raycastTarget = false;
        }
    }

    private void SeedFromBody()
    {
        var body = GetBody();
        if (!body) return;
        // Every def receives a count, including zero, so the list matches the body exactly.
        foreach (var def in ContentManager.buffDefs) _list.SetCount(def, body.GetBuffCount(def));
    }

    private void GiveBuffs()
    {
        var body = GetBody();
        if (!body) return;

        // Builds a map from buffIndex to count for every entry in the list, not only the edited
        // ones, with each count cast to uint.
        var counts = _list.Entries.ToDictionary(kvp => kvp.Key.buffIndex, kvp => (uint)kvp.Value.Count);
        new SetBuffCountMessage(body, counts).SendToServer();
        RebuildOwnedGrid();
    }

    /// <summary>
    /// Unlike the lookup in BodyStatsSection, this one has no fallback to the body object, and it
    /// returns a real null when no body is found.
    /// </summary>
    private static CharacterBody GetBody()
    {
        var user = PlayerSelection.Selected;
        if (!user || !user.master) return null;
        var body = user.master.GetBody();
        return body ? body : null;
    }
}
