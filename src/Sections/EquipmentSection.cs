/*
 * Builds the Equipment page. Every equipment def in the content catalog, sorted by its translated
 * name, becomes a button in an IconButtonList. A click sends a SetEquipmentMessage for the
 * selected player's inventory to the server.
 */
using System.Linq;
using Aerolt.Messages;
using RoR2;
using RoR2.ContentManagement;
using UnityEngine;

namespace Aerolt.UI.Sections;

/// <summary>A searchable list of every equipment; a click gives it to the selected player, replacing the one held.</summary>
public class EquipmentSection : IAeroltSection
{
    private IconButtonList<EquipmentDef> _list;

    public GameObject Root { get; private set; }
    public string Title => "Equipment";
    public bool ScrollableContent => false;

    public void Build(GameObject contentParent)
    {
        _list = new IconButtonList<EquipmentDef>(
            def => Language.GetString(def.nameToken),
            (def, icon, stillValid) =>
            {
                if (def.pickupIconSprite && stillValid()) icon.sprite = def.pickupIconSprite;
            },
            Give);
        Root = _list.Build(contentParent, ContentManager.equipmentDefs.OrderBy(def => Language.GetString(def.nameToken)));
    }

    public void OnShown() { }

    private static void Give(EquipmentDef def)
    {
        NetworkUser user = PlayerSelection.Selected;
        // Returns without sending when no player is selected, or when the selected player has no
        // master or inventory.
        if (!user || !user.master || !user.master.inventory) return;
        new SetEquipmentMessage(user.master.inventory, def.equipmentIndex).SendToServer();
    }
}
