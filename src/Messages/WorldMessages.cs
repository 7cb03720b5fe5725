/*
 * Network messages that act on the world rather than on one player: killing a team, spawning a
 * monster or interactable, changing the stage, charging the teleporter, setting its portals and
 * setting the time scale. Things to create are named by catalog name, index or spawn card name,
 * and are looked up again where the message is handled. A failed lookup makes Handle return
 * without doing anything.
 */
using System.Collections.Generic;
using RoR2;
using RoR2.CharacterAI;
using UnityEngine;
using UnityEngine.Networking;

namespace Aerolt.Messages;

/// <summary>Kills every body of the team.</summary>
public class KillAllTeamMessage : AeroltMessage
{
    private TeamIndex _team;

    public KillAllTeamMessage() { }

    public KillAllTeamMessage(TeamIndex team) => _team = team;

    public override void Serialize(NetworkWriter writer) => writer.Write((int)_team);
    public override void Deserialize(NetworkReader reader) => _team = (TeamIndex)reader.ReadInt32();

    public override void Handle()
    {
        foreach (TeamComponent member in TeamComponent.GetTeamMembers(_team))
            if (member.body) member.body.healthComponent.Suicide();
    }
}

/// <summary>
/// Summons a master with the body at the position on the team, with the elite's equipment and the
/// items. A braindead monster keeps its body but loses the AI that drives it.
/// </summary>
public class MonsterSpawnMessage : AeroltMessage
{
    private string _master, _body;
    private Vector3 _position;
    private TeamIndex _team;
    private EquipmentIndex _elite;
    private bool _braindead;
    private Dictionary<ItemDef, uint> _items = new();

    public MonsterSpawnMessage() { }

    public MonsterSpawnMessage(string master, string body, Vector3 position, TeamIndex team, EquipmentIndex elite, bool braindead,
        Dictionary<ItemDef, uint> items)
    {
        _master = master;
        _body = body;
        _position = position;
        _team = team;
        _elite = elite;
        _braindead = braindead;
        _items = items;
    }

    public override void Serialize(NetworkWriter writer)
    {
        writer.Write(_master);
        writer.Write(_body);
        writer.Write(_position);
        writer.Write((int)_team);
        writer.Write((int)_elite);
        writer.Write(_braindead);
        writer.Write(_items.Count);
        foreach (var (def, count) in _items)
        {
            writer.Write((int)def.itemIndex);
            writer.Write(count);
        }
    }

    public override void Deserialize(NetworkReader reader)
    {
        _master = reader.ReadString();
        _body = reader.ReadString();
        _position = reader.ReadVector3();
        _team = (TeamIndex)reader.ReadInt32();
        _elite = (EquipmentIndex)reader.ReadInt32();
        _braindead = reader.ReadBoolean();
        for (int i = reader.ReadInt32(); i > 0; i--)
            _items[ItemCatalog.GetItemDef((ItemIndex)reader.ReadInt32())] = reader.ReadUInt32();
    }

    public override void Handle()
    {
        // Both prefabs are found by name, such as "BeetleMaster" and "BeetleBody", and the spawn
        // is dropped if either is missing.
        GameObject masterPrefab = MasterCatalog.FindMasterPrefab(_master);
        GameObject bodyPrefab = BodyCatalog.FindBodyPrefab(_body);
        if (!masterPrefab || !bodyPrefab) return;

        CharacterMaster master = Object.Instantiate(masterPrefab).GetComponent<CharacterMaster>();
        master.teamIndex = _team;
        master.bodyPrefab = bodyPrefab;
        // Team, body, elite equipment and items are all set on the copy before it is spawned, so
        // the body is created with them in place.
        master.inventory.SetEquipmentIndex(_elite);
        foreach (var (def, count) in _items) master.inventory.GiveItem(def.itemIndex, (int)count);
        if (_braindead)
            foreach (BaseAI ai in master.GetComponents<BaseAI>()) Object.Destroy(ai);

        NetworkServer.Spawn(master.gameObject);
        // The master is spawned on the network first, then its body at the position sent.
        master.SpawnBody(_position);
    }
}

/// <summary>Goes on to the next stage, or to the scene given.</summary>
public class SceneChangeMessage : AeroltMessage
{
    /// <summary>
    /// Invalid is the default and means "go on to the next stage".
    /// </summary>
    private SceneIndex _scene = SceneIndex.Invalid;

    public SceneChangeMessage() { }

    public SceneChangeMessage(SceneIndex scene) => _scene = scene;

    public override void Serialize(NetworkWriter writer) => writer.Write((int)_scene);
    public override void Deserialize(NetworkReader reader) => _scene = (SceneIndex)reader.ReadInt32();

    public override void Handle()
    {
        Run run = Run.instance;
        // With no scene given, the run's next stage is used; otherwise the scene comes from the
        // catalog by index.
        SceneDef next = _scene == SceneIndex.Invalid ? run?.nextStageScene : SceneCatalog.GetSceneDef(_scene);
        if (next) run.AdvanceStage(next);
    }
}

/// <summary>Fully charges the stage's teleporter.</summary>
public class TeleporterChargeMessage : AeroltMessage
{
    public override void Handle()
    {
        if (TeleporterInteraction.instance) TeleporterInteraction.instance.chargeFraction = 1f;
    }
}

/// <summary>The teleporter will open that portal ("gold", "newt", "blue", "void"), or every one ("all"), when it finishes.</summary>
public class PortalSpawnMessage : AeroltMessage
{
    private string _portal;

    public PortalSpawnMessage() { }

    public PortalSpawnMessage(string portal) => _portal = portal;

    public override void Serialize(NetworkWriter writer) => writer.Write(_portal);
    public override void Deserialize(NetworkReader reader) => _portal = reader.ReadString();

    public override void Handle()
    {
        TeleporterInteraction teleporter = TeleporterInteraction.instance;
        if (!teleporter) return;
        bool all = _portal == "all";
        // The flags are combined with OR, so sending "gold" and then "blue" leaves both set. An
        // unknown name changes nothing, and "all" sets all four.
        teleporter.shouldSpawnGoldPortal |= all || _portal == "gold";
        teleporter.shouldSpawnNewtPortal |= all || _portal == "newt";
        teleporter.shouldSpawnBluePortal |= all || _portal == "blue";
        teleporter.shouldSpawnVoidPortal |= all || _portal == "void";
    }
}

/// <summary>Spawns the interactable of a spawn card at the position.</summary>
public class InteractableSpawnMessage : AeroltMessage
{
    /// <summary>Where the game keeps its interactable spawn cards.</summary>
    public const string SpawnCardFolder = "SpawnCards/InteractableSpawnCard";

    private InteractableSpawnCard _card;
    private Vector3 _position;

    public InteractableSpawnMessage() { }

    public InteractableSpawnMessage(InteractableSpawnCard card, Vector3 position)
    {
        _card = card;
        _position = position;
    }

    public override void Serialize(NetworkWriter writer)
    {
        // Only the card's asset name is sent, such as "iscChest".
        writer.Write(_card.name);
        writer.Write(_position);
    }

    public override void Deserialize(NetworkReader reader)
    {
        // The name is joined to the folder, for example
        // "SpawnCards/InteractableSpawnCard/iscChest". An unknown name yields no card, and Handle
        // then skips the spawn.
        _card = Resources.Load<InteractableSpawnCard>(SpawnCardFolder + "/" + reader.ReadString());
        _position = reader.ReadVector3();
    }

    public override void Handle()
    {
        if (_card) _card.DoSpawn(_position);
    }
}

/// <summary>Sets the run's time scale.</summary>
public class TimeScaleMessage : AeroltMessage
{
    private float _scale;

    public TimeScaleMessage() { }

    public TimeScaleMessage(float scale) => _scale = scale;

    public override void Serialize(NetworkWriter writer) => writer.Write(_scale);
    public override void Deserialize(NetworkReader reader) => _scale = reader.ReadSingle();

    /// <summary>
    /// The scale is applied exactly as it was sent.
    /// </summary>
    public override void Handle() => Time.timeScale = _scale;
}
