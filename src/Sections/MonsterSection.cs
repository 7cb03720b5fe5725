/*
 * Builds the Monsters page, which spawns a chosen monster at the first local player's position. A
 * row of options (team, elite, braindead, an item loadout) is read only when a monster in the icon
 * list is clicked, and SpawnMonster sends all of it to the server as one MonsterSpawnMessage. The
 * item loadout lives in _items, which the shared item editor edits directly, so the button label
 * is refreshed after opening the editor and each time the page is shown. A separate button kills
 * the Monster team.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Aerolt.Classes;
using Aerolt.Messages;
using RoR2;
using UniverseLib.UI;
using UniverseLib.UI.Models;
using UnityEngine;
using UnityEngine.UI;

namespace Aerolt.UI.Sections;

public class MonsterSection : IAeroltSection
{
    /// <summary>
    /// Parallel lists: a dropdown option's position is the index into both, and entry 0 is always
    /// "None" with EquipmentIndex.None.
    /// </summary>
    private readonly List<string> _eliteNames = [];
    private readonly List<EquipmentIndex> _eliteIndices = [];

    private Dropdown? _teamDropdown;
    private Dropdown? _eliteDropdown;
    private Toggle? _brainDead;
    private IconButtonList<CharacterMaster>? _list;
    /// <summary>
    /// Loadout filled in by the item editor through DictionaryItemTarget and read when a monster is
    /// spawned; it persists between spawns.
    /// </summary>
    private readonly Dictionary<ItemDef, int> _items = [];
    private ButtonRef? _editItemsButton;

    public GameObject? Root { get; private set; }
    public string Title => "Monsters";
    public bool ScrollableContent => false;

    public void Build(GameObject contentParent)
    {
        Root = UIFactory.CreateVerticalGroup(contentParent, "MonsterSection", false, false, true, true, 4, bgColor: new Color(0.14f, 0.14f, 0.14f));
        UIFactory.SetLayoutElement(Root, flexibleWidth: 9999, flexibleHeight: 9999);

        var optionsRow = UIFactory.CreateHorizontalGroup(Root, "Options", false, false, true, true, 6);
        UIFactory.SetLayoutElement(optionsRow, minHeight: 32, flexibleWidth: 9999, flexibleHeight: 0);

        UIFactory.CreateDropdown(optionsRow, "TeamDropdown", out _teamDropdown, "Team", 14, null, Enum.GetNames(typeof(TeamIndex)));
        UIFactory.SetLayoutElement(_teamDropdown!.gameObject, minHeight: 28, minWidth: 120, flexibleWidth: 9999, flexibleHeight: 0);
        // The dropdown starts on the Monster team when that name exists in TeamIndex, otherwise on
        // the first option.
        var defaultTeam = Array.IndexOf(Enum.GetNames(typeof(TeamIndex)), "Monster");
        if (defaultTeam >= 0) _teamDropdown.value = defaultTeam;

        BuildEliteOptions();
        UIFactory.CreateDropdown(optionsRow, "EliteDropdown", out _eliteDropdown, "Elite", 14, null, [.. _eliteNames]);
        UIFactory.SetLayoutElement(_eliteDropdown!.gameObject, minHeight: 28, minWidth: 120, flexibleWidth: 9999, flexibleHeight: 0);

        var brainDeadObj = UIFactory.CreateToggle(optionsRow, "BrainDead", out _brainDead, out var brainDeadLabel);
        UIFactory.SetLayoutElement(brainDeadObj, minHeight: 28, minWidth: 100, flexibleWidth: 0, flexibleHeight: 0);
        brainDeadLabel.text = "Braindead";

        _editItemsButton = UIFactory.CreateButton(optionsRow, "EditItems", "Edit Items");
        UIFactory.SetLayoutElement(_editItemsButton.Component.gameObject, minHeight: 28, minWidth: 120, flexibleWidth: 0, flexibleHeight: 0);
        _editItemsButton.OnClick += OpenItemEditor;
        UpdateEditItemsLabel();

        var killButton = UIFactory.CreateButton(optionsRow, "KillAllMonsters", "Kill All Monsters");
        UIFactory.SetLayoutElement(killButton.Component.gameObject, minHeight: 28, minWidth: 130, flexibleWidth: 0, flexibleHeight: 0);
        killButton.OnClick += KillAllMonsters;

        _list = new IconButtonList<CharacterMaster>(
            master => Language.GetString(master.bodyPrefab.GetComponent<CharacterBody>().baseNameToken),
            (master, icon, stillValid) =>
            {
                var sprite = IconCache.GetMasterIcon(master);
                // The icon loads later, so it is applied only if the button and icon still exist
                // and stillValid reports the row as current.
                if (sprite && icon && stillValid()) icon.sprite = sprite;
            },
            SpawnMonster);
        // Only masters whose body has a portrait icon are listed, sorted by their localized
        // display name.
        _list.Build(Root, MasterCatalog.allMasters
            .Where(x => x.bodyPrefab &&
                        x.bodyPrefab.GetComponent<CharacterBody>()?.portraitIcon)
            .OrderBy(x => Language.GetString(x.bodyPrefab.GetComponent<CharacterBody>().baseNameToken)));
    }

    private void BuildEliteOptions()
    {
        _eliteNames.Clear();
        _eliteIndices.Clear();

        _eliteNames.Add("None");
        _eliteIndices.Add(EquipmentIndex.None);

        foreach (var eliteDef in EliteCatalog.eliteDefs)
        {
            // Elites without an equipment def are skipped, because spawning selects the elite by
            // its equipment index.
            if (!eliteDef || !eliteDef.eliteEquipmentDef)
                continue;

            _eliteNames.Add(Language.GetStringFormatted(eliteDef.modifierToken, "Monster"));
            _eliteIndices.Add(eliteDef.eliteEquipmentDef.equipmentIndex);
        }
    }

    public void OnShown() => UpdateEditItemsLabel();

    /// <summary>
    /// Always targets TeamIndex.Monster, whatever the team dropdown shows.
    /// </summary>
    private static void KillAllMonsters() => new KillAllTeamMessage(TeamIndex.Monster).SendToServer();

    private void OpenItemEditor()
    {
        AeroltUniverseUI.OpenItemEditor(new DictionaryItemTarget(_items, "Monster Items"));
        // The label is updated right away, and again in OnShown, since the editor changes _items
        // after this returns.
        UpdateEditItemsLabel();
    }

    private void UpdateEditItemsLabel()
    {
        if (_editItemsButton?.ButtonText)
            _editItemsButton.ButtonText.text = _items.Count > 0 ? $"Edit Items ({_items.Count})" : "Edit Items";
    }

    private void SpawnMonster(CharacterMaster monsterMaster)
    {
        var player = LocalUserManager.GetFirstLocalUser();
        if (player?.cachedBody == null) return;

        var pos = player.cachedBody.transform.position;
        var body = monsterMaster.bodyPrefab;
        // Any value outside the elite list falls back to no elite.
        var elite = _eliteDropdown!.value >= 0 && _eliteDropdown.value < _eliteIndices.Count
            ? _eliteIndices[_eliteDropdown.value]
            : EquipmentIndex.None;
        // The option index is mapped to a value by position in Enum.GetValues, which lists values
        // in the same order Enum.GetNames used to build the options.
        var team = (TeamIndex)Enum.GetValues(typeof(TeamIndex)).GetValue(_teamDropdown!.value);
        // Null item keys and counts of zero or less are dropped, so the cast to uint only sees
        // positive numbers.
        var items = _items
            .Where(kvp => kvp.Key && kvp.Value > 0)
            .ToDictionary(kvp => kvp.Key, kvp => (uint)kvp.Value);

        new MonsterSpawnMessage(monsterMaster.name, body.name, pos, team, elite, _brainDead!.isOn, items).SendToServer();
    }
}
