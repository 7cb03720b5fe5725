using System.Collections.Generic;
using System.Linq;
using RoR2;
using RoR2.ContentManagement;
using UnityEngine;

namespace Aerolt.Classes;

public static class ItemHelpers
{
    /// <summary>The items Give All leaves out: hidden ones and those with no tier.</summary>
    public static IEnumerable<ItemDef> GiveAllFilteredItems =>
        ContentManager.itemDefs.Where(def => def.hidden || def.tier == ItemTier.NoTier);

    /// <summary>A small chest's drop table: mostly common items, some uncommon, rarely a legendary.</summary>
    public static readonly PickupDropTable Chest1DropTable = CreateChest1DropTable();

    private static PickupDropTable CreateChest1DropTable()
    {
        BasicPickupDropTable table = ScriptableObject.CreateInstance<BasicPickupDropTable>();
        table.tier1Weight = 0.8f;
        table.tier2Weight = 0.2f;
        table.tier3Weight = 0.01f;
        return table;
    }
}
