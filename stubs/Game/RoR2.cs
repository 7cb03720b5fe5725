// Stand-in for the game (RoR2, RoR2.ContentManagement, RoR2.CharacterAI, HG), which no registry
// serves: its catalogs, players, bodies and run as plain state that the host fills and prints.
// Only what the plug-in and the example call.
using System;
using System.Collections.Generic;
using System.Linq;
using HG;
using RoR2.ContentManagement;
using UnityEngine;
using UnityEngine.Networking;
using Zio;
using Object = UnityEngine.Object;

namespace HG
{
    public static class ArrayUtils
    {
        public static T GetSafe<T>(T[] array, int index) => index >= 0 && index < array.Length ? array[index] : default;
    }
}

namespace RoR2.ContentManagement
{
    public static class ContentManager
    {
        public static ItemDef[] _itemDefs = new ItemDef[0];
        public static ItemDef[] itemDefs => _itemDefs;
        public static BuffDef[] buffDefs = new BuffDef[0];
        public static EquipmentDef[] equipmentDefs = new EquipmentDef[0];
    }
}

namespace RoR2.CharacterAI
{
    /// <summary>Drives a monster; a master without one stands still.</summary>
    public class BaseAI : MonoBehaviour { }
}

namespace RoR2
{
    public enum ItemIndex { None = -1 }
    public enum BuffIndex { None = -1 }
    public enum EquipmentIndex { None = -1 }
    public enum BodyIndex { None = -1 }
    public enum SceneIndex { Invalid = -1 }
    public enum ItemTier { Tier1, Tier2, Tier3, Lunar, Boss, NoTier }
    public enum SceneType { Invalid = -1, Stage, Intermission, Menu, Cutscene, UntimedStage }
    public enum TeamIndex : sbyte { None = -1, Neutral, Player, Monster, Lunar, Void, Count }

    public class ItemDef : ScriptableObject
    {
        public ItemIndex itemIndex;
        public string nameToken;
        public ItemTier tier;
        public bool hidden;
        public Sprite pickupIconSprite;
    }

    public class BuffDef : ScriptableObject
    {
        public BuffIndex buffIndex;
        public Sprite iconSprite;
        public Color buffColor = Color.white;
    }

    public class EquipmentDef : ScriptableObject
    {
        public EquipmentIndex equipmentIndex;
        public string nameToken;
        public Sprite pickupIconSprite;
    }

    public class EliteDef : ScriptableObject
    {
        public string modifierToken;
        public EquipmentDef eliteEquipmentDef;
    }

    public class SceneDef : ScriptableObject
    {
        public SceneIndex sceneDefIndex;
        public string nameToken, cachedName;
        public SceneType sceneType;
    }

    public static class ItemCatalog
    {
        public static ItemDef GetItemDef(ItemIndex itemIndex) => ArrayUtils.GetSafe(ContentManager._itemDefs, (int)itemIndex);
    }

    /// <summary>The pickups here are the items, in catalog order.</summary>
    public static class PickupCatalog
    {
        public static PickupIndex FindPickupIndex(ItemIndex itemIndex) => new PickupIndex((int)itemIndex);

        public static PickupDef GetPickupDef(PickupIndex pickupIndex) =>
            ItemCatalog.GetItemDef((ItemIndex)pickupIndex.value) ? new PickupDef { itemIndex = (ItemIndex)pickupIndex.value } : null;
    }

    public readonly struct PickupIndex
    {
        public static readonly PickupIndex none = new PickupIndex(-1);
        public readonly int value;
        public PickupIndex(int value) => this.value = value;
    }

    public class PickupDef
    {
        public ItemIndex itemIndex;
    }

    public struct UniquePickup
    {
        public PickupIndex pickupIndex;
    }

    public abstract class PickupDropTable : ScriptableObject
    {
        public abstract UniquePickup GeneratePickup(Xoroshiro128Plus rng);
    }

    /// <summary>Picks a tier by weight, then one of that tier's shown items.</summary>
    public class BasicPickupDropTable : PickupDropTable
    {
        /// <summary>
        /// The game's BasicPickupDropTable also weighs other pools, such as boss, lunar and
        /// equipment pickups. This stub weighs only these three item tiers.
        /// </summary>
        public float tier1Weight, tier2Weight, tier3Weight;

        public override UniquePickup GeneratePickup(Xoroshiro128Plus rng)
        {
            var tiers = new[] { (ItemTier.Tier1, tier1Weight), (ItemTier.Tier2, tier2Weight), (ItemTier.Tier3, tier3Weight) };
            float roll = rng.nextNormalizedFloat * tiers.Sum(t => t.Item2);
            foreach ((ItemTier tier, float weight) in tiers)
            {
                if ((roll -= weight) > 0f) continue;
                ItemDef[] items = ContentManager._itemDefs.Where(d => d.tier == tier && !d.hidden).ToArray();
                if (items.Length > 0) return new UniquePickup { pickupIndex = PickupCatalog.FindPickupIndex(items[rng.RangeInt(0, items.Length)].itemIndex) };
            }
            return new UniquePickup { pickupIndex = PickupIndex.none };
        }
    }

    /// <summary>A seeded random source.</summary>
    public class Xoroshiro128Plus
    {
        private readonly System.Random _random;
        /// <summary>
        /// The game's Xoroshiro128Plus runs the xoroshiro128+ generator. This stub instead draws
        /// from System.Random, seeded with the low 32 bits of the seed, so the same seed gives
        /// other numbers than it does in the game.
        /// </summary>
        public Xoroshiro128Plus(ulong seed) => _random = new System.Random((int)seed);
        public float nextNormalizedFloat => (float)_random.NextDouble();
        public int RangeInt(int minInclusive, int maxExclusive) => _random.Next(minInclusive, maxExclusive);
    }

    public static class BodyCatalog
    {
        /// <summary>Stand-in only: the body prefabs by body index, filled by the host.</summary>
        public static GameObject[] bodyPrefabs = new GameObject[0];

        public static IEnumerable<CharacterBody> allBodyPrefabBodyBodyComponents => bodyPrefabs.Select(p => p.GetComponent<CharacterBody>());
        public static GameObject GetBodyPrefab(BodyIndex bodyIndex) => ArrayUtils.GetSafe(bodyPrefabs, (int)bodyIndex);
        public static GameObject FindBodyPrefab(CharacterBody bodyComponent) => GetBodyPrefab(bodyComponent.bodyIndex);
        public static GameObject FindBodyPrefab(string bodyName) => bodyPrefabs.FirstOrDefault(p => p.name == bodyName);
    }

    public static class MasterCatalog
    {
        /// <summary>Stand-in only: the master prefabs, filled by the host.</summary>
        public static GameObject[] masterPrefabs = new GameObject[0];

        public static IEnumerable<CharacterMaster> allMasters => masterPrefabs.Select(p => p.GetComponent<CharacterMaster>());
        public static GameObject FindMasterPrefab(string name) => masterPrefabs.FirstOrDefault(p => p.name == name);
    }

    public static class EliteCatalog
    {
        public static EliteDef[] eliteDefs = new EliteDef[0];
    }

    public static class SceneCatalog
    {
        public static SceneDef[] allSceneDefs = new SceneDef[0];
        public static SceneDef GetSceneDef(SceneIndex sceneIndex) => ArrayUtils.GetSafe(allSceneDefs, (int)sceneIndex);
    }

    public static class Language
    {
        /// <summary>Stand-in only: the token table, filled by the host. An unknown token reads as itself.</summary>
        public static readonly Dictionary<string, string> tokens = new Dictionary<string, string>();

        public static string GetString(string token) => token != null && tokens.TryGetValue(token, out string s) ? s : token;
        public static string GetStringFormatted(string token, params object[] args) => string.Format(GetString(token), args);
    }

    public static class Chat
    {
        public static void AddMessage(string message) => Console.WriteLine("[Chat] " + message);
    }

    public static class RoR2Application
    {
        public static Xoroshiro128Plus rng = new Xoroshiro128Plus(0);
        public static Action onLoad;

        /// <summary>Where the player's settings are kept; the host points it at a folder on disk.</summary>
        public static IFileSystem cloudStorage;
    }

    public class NetworkUser : NetworkBehaviour
    {
        public static IReadOnlyList<NetworkUser> readOnlyInstancesList => FindObjectsOfType<NetworkUser>();

        public ulong id;
        public string userName;
        public CharacterMaster master;

        /// <summary>Set for the players of this machine, null for the others.</summary>
        public LocalUser localUser;
    }

    public class LocalUser
    {
        public NetworkUser currentNetworkUser;
        public CharacterBody cachedBody => currentNetworkUser && currentNetworkUser.master ? currentNetworkUser.master.GetBody() : null;
    }

    public static class LocalUserManager
    {
        public static LocalUser GetFirstLocalUser() => NetworkUser.readOnlyInstancesList.Select(u => u.localUser).FirstOrDefault(l => l != null);
    }

    public class CharacterMaster : NetworkBehaviour
    {
        public GameObject bodyPrefab;
        public TeamIndex teamIndex;
        private CharacterBody _body;

        public Inventory inventory => GetComponent<Inventory>();
        public bool hasBody => _body;
        public CharacterBody GetBody() => _body ? _body : null;
        public GameObject GetBodyObject() => _body ? _body.gameObject : null;

        public CharacterBody SpawnBody(Vector3 position)
        {
            _body = Instantiate(bodyPrefab).GetComponent<CharacterBody>();
            _body.transform.position = position;
            _body.master = this;
            _body.teamComponent.teamIndex = teamIndex;
            NetworkServer.Spawn(_body.gameObject);
            return _body;
        }

        /// <summary>Server only: on a client it does nothing, as in the game.</summary>
        public CharacterBody Respawn(Vector3 position)
        {
            if (!NetworkServer.active) return null;
            if (_body) Destroy(_body.gameObject);
            return SpawnBody(position);
        }
    }

    public class CharacterBody : NetworkBehaviour
    {
        public string baseNameToken;
        public Texture portraitIcon;
        public BodyIndex bodyIndex;
        public CharacterMaster master;
        public float baseMaxHealth = 100f, baseRegen = 1f, baseMoveSpeed = 7f, baseDamage = 12f, baseAttackSpeed = 1f, baseCrit = 1f, baseArmor;
        private Dictionary<BuffIndex, int> _buffs;

        public HealthComponent healthComponent => GetComponent<HealthComponent>();
        public TeamComponent teamComponent => GetComponent<TeamComponent>();

        public int GetBuffCount(BuffDef buffDef) => buffDef && _buffs.TryGetValue(buffDef.buffIndex, out int n) ? n : 0;
        public void SetBuffCount(BuffIndex buffType, int newCount) => _buffs[buffType] = newCount;

        private void Awake() => _buffs = new Dictionary<BuffIndex, int>();
    }

    public class Inventory : NetworkBehaviour
    {
        private Dictionary<ItemIndex, int> _items;

        public EquipmentIndex currentEquipmentIndex { get; private set; } = EquipmentIndex.None;

        public int GetItemCountEffective(ItemDef itemDef) => itemDef && _items.TryGetValue(itemDef.itemIndex, out int n) ? n : 0;

        /// <summary>A negative count takes items away, down to none.</summary>
        public void GiveItem(ItemIndex itemIndex, int count = 1) =>
            _items[itemIndex] = Math.Max(0, (_items.TryGetValue(itemIndex, out int n) ? n : 0) + count);

        public void SetEquipmentIndex(EquipmentIndex newEquipmentIndex) => currentEquipmentIndex = newEquipmentIndex;

        private void Awake() => _items = new Dictionary<ItemIndex, int>();
    }

    public class HealthComponent : MonoBehaviour
    {
        public bool godMode;

        /// <summary>The body dies and is removed.</summary>
        public void Suicide() => Destroy(gameObject);
    }

    public class TeamComponent : MonoBehaviour
    {
        public TeamIndex teamIndex;
        public CharacterBody body => GetComponent<CharacterBody>();

        public static IReadOnlyList<TeamComponent> GetTeamMembers(TeamIndex teamIndex) =>
            FindObjectsOfType<TeamComponent>().Where(t => t.teamIndex == teamIndex).ToArray();
    }

    public class Run
    {
        public static Run instance;

        public SceneDef stage;
        public int stageClearCount;

        /// <summary>The stage after this one in catalog order, round to the first.</summary>
        public SceneDef nextStageScene
        {
            get
            {
                List<SceneDef> stages = SceneCatalog.allSceneDefs.Where(s => s.sceneType == SceneType.Stage).ToList();
                return stages[(stages.IndexOf(stage) + 1) % stages.Count];
            }
        }

        public void AdvanceStage(SceneDef nextScene)
        {
            stageClearCount++;
            stage = nextScene;
        }
    }

    public class TeleporterInteraction : MonoBehaviour
    {
        public static TeleporterInteraction instance;

        public float chargeFraction;
        public int shrineBonusStacks;

        /// <summary>The portals that open when the teleporter finishes.</summary>
        public bool shouldSpawnGoldPortal, shouldSpawnNewtPortal, shouldSpawnBluePortal, shouldSpawnVoidPortal;

        public void AddShrineStack() => shrineBonusStacks++;

        private void Awake() => instance = this;
    }

    public class SpawnCard : ScriptableObject
    {
        public GameObject prefab;

        /// <summary>Places a copy of the prefab at the position and spawns it on the network.</summary>
        public GameObject DoSpawn(Vector3 position)
        {
            GameObject spawned = Object.Instantiate(prefab);
            spawned.transform.position = position;
            NetworkServer.Spawn(spawned);
            return spawned;
        }
    }

    public class InteractableSpawnCard : SpawnCard { }

    public class PurchaseInteraction : NetworkBehaviour
    {
        public string displayNameToken;
    }
}
