/*
 * Sets up a small, repeatable game world for the example and prints its state. Build fills the
 * content catalogs (items, equipment, buffs, elites, bodies, masters, scenes and interactable
 * spawn cards), starts a run on the first scene, places a teleporter and spawns two players.
 * PrintWorld reads that same state back, one line per player, monster, interactable and stage
 * fact. Several steps depend on what came before: catalog indices must equal array positions,
 * bodies must exist before masters look them up, and elites take equipment by position.
 */
using System.Linq;
using RoR2;
using RoR2.CharacterAI;
using RoR2.ContentManagement;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// The game's side of the example: a small run with its content, two players and a stage with a
/// teleporter, and the state that `world` prints.
/// </summary>
internal static class Game
{
    public static void Build()
    {
        // Both generators get the same fixed seed, so random draws repeat from one run of the
        // example to the next.
        Random.InitState(1);
        RoR2Application.rng = new Xoroshiro128Plus(1);

        ContentManager._itemDefs = new[]
        {
            Item("Whetstone", "Whetstone", ItemTier.Tier1), Item("Feather", "Feather", ItemTier.Tier1),
            Item("Lantern", "Lantern", ItemTier.Tier2), Item("Compass", "Compass", ItemTier.Tier2),
            Item("Crown", "Crown", ItemTier.Tier3), Item("Marker", "Hidden Marker", ItemTier.NoTier),
        };
        // Only the last entry, Marker, is hidden; it is also the only one with NoTier.
        ContentManager._itemDefs.Last().hidden = true;
        // Each item's index is its array position, so index 0 is Whetstone and index 5 is Marker.
        for (int i = 0; i < ContentManager._itemDefs.Length; i++) ContentManager._itemDefs[i].itemIndex = (ItemIndex)i;

        ContentManager.equipmentDefs = new[] { "Flask", "Beacon", "Ember Crest", "Frost Crest" }.Select((name, i) =>
        {
            // The asset name drops the spaces, so "Ember Crest" becomes "EmberCrest", while the
            // language token keeps the spaced name for display.
            var def = Def<EquipmentDef>(name.Replace(" ", ""));
            def.nameToken = Token("EQUIPMENT_" + i, name);
            // Equipment() in PrintWorld indexes equipmentDefs with this value, so it must match
            // the array position.
            def.equipmentIndex = (EquipmentIndex)i;
            def.pickupIconSprite = Icon(def.name);
            return def;
        }).ToArray();

        ContentManager.buffDefs = new[] { ("Haste", Color.green), ("Shield", new Color(0.3f, 0.6f, 1f)), ("Burn", Color.red) }
            .Select((b, i) =>
            {
                var def = Def<BuffDef>(b.Item1);
                def.buffIndex = (BuffIndex)i;
                def.buffColor = b.Item2;
                def.iconSprite = Icon(b.Item1);
                return def;
            }).ToArray();

        EliteCatalog.eliteDefs = new[] { ("Blazing", 2), ("Frozen", 3) }.Select(e =>
        {
            var def = Def<EliteDef>(e.Item1);
            // The token's text holds a {0} placeholder, for example "Blazing {0}".
            def.modifierToken = Token("ELITE_" + e.Item1.ToUpperInvariant(), e.Item1 + " {0}");
            // Each elite takes its equipment by position: Blazing gets 2 (Ember Crest) and Frozen
            // gets 3 (Frost Crest).
            def.eliteEquipmentDef = ContentManager.equipmentDefs[e.Item2];
            return def;
        }).ToArray();

        BodyCatalog.bodyPrefabs = new[] { "Ranger", "Brawler", "Beetle", "Wisp" }.Select((name, i) =>
        {
            GameObject prefab = Prefab(name + "Body", typeof(CharacterBody), typeof(HealthComponent), typeof(TeamComponent));
            var body = prefab.GetComponent<CharacterBody>();
            body.bodyIndex = (BodyIndex)i;
            body.baseNameToken = Token(name.ToUpperInvariant() + "_BODY_NAME", name);
            // IconCache turns this Texture2D portrait into a sprite; a non-texture portrait would
            // give no icon.
            body.portraitIcon = new Texture2D(64, 64) { name = name + "Portrait" };
            return prefab;
        }).ToArray();

        MasterCatalog.masterPrefabs = new[] { "Beetle", "Wisp" }.Select(name =>
        {
            GameObject prefab = Prefab(name + "Master", typeof(CharacterMaster), typeof(Inventory), typeof(BaseAI));
            // The master finds its body by name ("Beetle" becomes "BeetleBody"), so bodyPrefabs
            // must be filled before this runs.
            prefab.GetComponent<CharacterMaster>().bodyPrefab = BodyCatalog.FindBodyPrefab(name + "Body");
            return prefab;
        }).ToArray();

        SceneCatalog.allSceneDefs = new[]
        {
            ("forest", "Quiet Forest", SceneType.Stage), ("dunes", "Red Dunes", SceneType.Stage),
            ("summit", "Cold Summit", SceneType.Stage), ("market", "Hidden Market", SceneType.Intermission),
        }.Select((s, i) =>
        {
            var def = Def<SceneDef>(s.Item1);
            def.nameToken = Token("SCENE_" + s.Item1.ToUpperInvariant(), s.Item2);
            def.cachedName = s.Item1;
            // Scene indices follow array order: forest is 0, dunes 1, summit 2 and market 3.
            def.sceneDefIndex = (SceneIndex)i;
            def.sceneType = s.Item3;
            return def;
        }).ToArray();

        foreach (string name in new[] { "Chest", "Shrine" })
        {
            var card = Def<InteractableSpawnCard>("isc" + name);
            card.prefab = Prefab(name, typeof(PurchaseInteraction));
            card.prefab.GetComponent<PurchaseInteraction>().displayNameToken = Token(name.ToUpperInvariant() + "_NAME", name);
            // The key is the folder and card name, for example
            // "SpawnCards/InteractableSpawnCard/iscChest". InteractableSpawnMessage builds the
            // same path when it loads a card.
            Resources.assets["SpawnCards/InteractableSpawnCard/" + card.name] = card;
        }

        // The run starts on scene 0, forest.
        Run.instance = new Run { stage = SceneCatalog.allSceneDefs[0] };
        new GameObject("Teleporter").AddComponent<TeleporterInteraction>().transform.position = new Vector3(20f, 0f, -10f);

        // The body argument is an index into bodyPrefabs: the Host gets 0 (Ranger) and the Friend
        // gets 1 (Brawler).
        Player(1, "Host", 0, new Vector3(4f, 0f, 2f), true);
        Player(2, "Friend", 1, new Vector3(-6f, 0f, 3f), false);
    }

    private static ItemDef Item(string name, string display, ItemTier tier)
    {
        var def = Def<ItemDef>(name);
        def.nameToken = Token("ITEM_" + name.ToUpperInvariant() + "_NAME", display);
        def.tier = tier;
        def.pickupIconSprite = Icon(name);
        return def;
    }

    private static T Def<T>(string name) where T : ScriptableObject, new()
    {
        var def = ScriptableObject.CreateInstance<T>();
        def.name = name;
        return def;
    }

    private static string Token(string token, string text)
    {
        Language.tokens[token] = text;
        return token;
    }

    private static Sprite Icon(string name) => Sprite.Create(new Texture2D(32, 32) { name = name + "Icon" }, new Rect(0, 0, 32, 32), Vector2.zero);

    /// <summary>Prefabs stay inactive, out of the scene; Instantiate makes live copies.</summary>
    private static GameObject Prefab(string name, params System.Type[] components)
    {
        var prefab = new GameObject(name, components);
        prefab.SetActive(false);
        return prefab;
    }

    private static void Player(ulong id, string name, int body, Vector3 position, bool local)
    {
        var masterObject = new GameObject(name + "Master", typeof(CharacterMaster), typeof(Inventory));
        var master = masterObject.GetComponent<CharacterMaster>();
        master.teamIndex = TeamIndex.Player;
        master.bodyPrefab = BodyCatalog.bodyPrefabs[body];
        // The master is spawned on the network before its body is created at the given position.
        NetworkServer.Spawn(masterObject);
        master.SpawnBody(position);

        var user = new GameObject("NetworkUser " + name).AddComponent<NetworkUser>();
        user.id = id;
        user.userName = name;
        user.master = master;
        // Only the local player gets a LocalUser pointing back at its own NetworkUser.
        if (local) user.localUser = new LocalUser { currentNetworkUser = user };
        NetworkServer.Spawn(user.gameObject);
    }

    /// <summary>The state the jobs change, a line a thing.</summary>
    public static void PrintWorld()
    {
        System.Console.WriteLine("-- world");
        foreach (NetworkUser user in NetworkUser.readOnlyInstancesList)
        {
            CharacterBody body = user.master.GetBody();
            // Every public float field of CharacterBody is listed by name and value through
            // reflection.
            string stats = string.Join(" ", typeof(CharacterBody).GetFields().Where(f => f.FieldType == typeof(float))
                .Select(f => $"{f.Name}={f.GetValue(body)}"));
            // The Unity truth test on body prints god=off and no buffs when the player has no
            // body.
            System.Console.WriteLine($"player {user.userName} body={Name(body)} god={(body && body.healthComponent.godMode ? "on" : "off")} " +
                $"items=[{Items(user.master.inventory)}] equipment={Equipment(user.master.inventory.currentEquipmentIndex)} " +
                $"buffs=[{string.Join(", ", ContentManager.buffDefs.Where(b => body && body.GetBuffCount(b) > 0).Select(b => $"{b.name} x{body.GetBuffCount(b)}"))}] {stats}");
        }
        // Every master that is not on the Player team is printed as a monster, and ai=off shows
        // that no BaseAI component is present.
        foreach (CharacterMaster master in Object.FindObjectsOfType<CharacterMaster>().Where(m => m.teamIndex != TeamIndex.Player))
            System.Console.WriteLine($"monster {master.name} team={master.teamIndex} body={Name(master.GetBody())} " +
                $"elite={Equipment(master.inventory.currentEquipmentIndex)} items=[{Items(master.inventory)}] ai={(master.GetComponent<BaseAI>() ? "on" : "off")}");
        foreach (PurchaseInteraction interactable in Object.FindObjectsOfType<PurchaseInteraction>())
            System.Console.WriteLine($"interactable {Language.GetString(interactable.displayNameToken)} at {interactable.transform.position}");
        TeleporterInteraction tp = TeleporterInteraction.instance;
        System.Console.WriteLine($"stage {Run.instance.stage.cachedName} cleared={Run.instance.stageClearCount}");
        // Open portal flags are printed in a fixed order: gold, newt, blue, void.
        System.Console.WriteLine($"teleporter charge={tp.chargeFraction} shrine={tp.shrineBonusStacks} portals=" +
            $"{(tp.shouldSpawnGoldPortal ? "gold " : "")}{(tp.shouldSpawnNewtPortal ? "newt " : "")}{(tp.shouldSpawnBluePortal ? "blue " : "")}{(tp.shouldSpawnVoidPortal ? "void" : "")}");
        System.Console.WriteLine($"timescale {Time.timeScale}");
    }

    /// <summary>
    /// A missing body prints as "dead".
    /// </summary>
    private static string Name(CharacterBody body) => body ? Language.GetString(body.baseNameToken) + " at " + body.transform.position : "dead";

    /// <summary>
    /// Only items with an effective count above zero are listed, in catalog order.
    /// </summary>
    private static string Items(Inventory inventory) => string.Join(", ", ContentManager.itemDefs
        .Where(d => inventory.GetItemCountEffective(d) > 0).Select(d => $"{d.name} x{inventory.GetItemCountEffective(d)}"));

    /// <summary>
    /// The index is used directly as an array position into equipmentDefs.
    /// </summary>
    private static string Equipment(EquipmentIndex index) => index == EquipmentIndex.None ? "none" : ContentManager.equipmentDefs[(int)index].name;
}
