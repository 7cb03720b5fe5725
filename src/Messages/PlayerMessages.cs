/*
 * Network messages that change a player or body: items, buffs, equipment, body type, a stat and
 * god mode. Each one writes its target object with the writer and its catalog entries as integer
 * indices. Deserialize reads these back in the same order and resolves them locally, then Handle
 * applies the change. Every Handle first checks that its target still resolves and does nothing if
 * it does not.
 */
using System.Collections.Generic;
using System.Reflection;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace Aerolt.Messages;

/// <summary>Sets each listed item of an inventory to its absolute count.</summary>
public class SetItemCountMessage : AeroltMessage
{
    private Inventory _inventory;
    /// <summary>
    /// The dictionary starts empty so an instance made with the parameterless constructor can be
    /// filled by Deserialize.
    /// </summary>
    private Dictionary<ItemDef, int> _counts = new();

    /// <summary>
    /// AeroltMessage.Read creates messages with Activator.CreateInstance, so each message type
    /// needs a parameterless constructor.
    /// </summary>
    public SetItemCountMessage() { }

    public SetItemCountMessage(Inventory inventory, Dictionary<ItemDef, int> counts)
    {
        _inventory = inventory;
        _counts = counts;
    }

    public override void Serialize(NetworkWriter writer)
    {
        writer.Write(_inventory.gameObject);
        // The count is written before the pairs so Deserialize knows how many index and count
        // pairs to read.
        writer.Write(_counts.Count);
        foreach (var (def, count) in _counts)
        {
            writer.Write((int)def.itemIndex);
            writer.Write(count);
        }
    }

    public override void Deserialize(NetworkReader reader)
    {
        // The target can resolve to null, for example when the object is gone, and Handle checks
        // for that.
        _inventory = reader.ReadGameObject()?.GetComponent<Inventory>();
        for (int i = reader.ReadInt32(); i > 0; i--)
            _counts[ItemCatalog.GetItemDef((ItemIndex)reader.ReadInt32())] = reader.ReadInt32();
    }

    public override void Handle()
    {
        if (!_inventory) return;
        foreach (var (def, count) in _counts)
            _inventory.GiveItem(def.itemIndex, count - _inventory.GetItemCountEffective(def));
    }
}

/// <summary>Sets each listed buff of a body to its count.</summary>
public class SetBuffCountMessage : AeroltMessage
{
    private CharacterBody _body;
    private Dictionary<BuffIndex, uint> _counts = new();

    public SetBuffCountMessage() { }

    public SetBuffCountMessage(CharacterBody body, Dictionary<BuffIndex, uint> counts)
    {
        _body = body;
        _counts = counts;
    }

    public override void Serialize(NetworkWriter writer)
    {
        writer.Write(_body.gameObject);
        writer.Write(_counts.Count);
        foreach (var (buff, count) in _counts)
        {
            writer.Write((int)buff);
            writer.Write(count);
        }
    }

    public override void Deserialize(NetworkReader reader)
    {
        _body = reader.ReadGameObject()?.GetComponent<CharacterBody>();
        for (int i = reader.ReadInt32(); i > 0; i--)
            _counts[(BuffIndex)reader.ReadInt32()] = reader.ReadUInt32();
    }

    public override void Handle()
    {
        if (!_body) return;
        // The counts travel as unsigned values and are cast to int here.
        foreach (var (buff, count) in _counts) _body.SetBuffCount(buff, (int)count);
    }
}

/// <summary>Gives an inventory that equipment, replacing the one held.</summary>
public class SetEquipmentMessage : AeroltMessage
{
    private Inventory _inventory;
    private EquipmentIndex _equipment;

    public SetEquipmentMessage() { }

    public SetEquipmentMessage(Inventory inventory, EquipmentIndex equipment)
    {
        _inventory = inventory;
        _equipment = equipment;
    }

    public override void Serialize(NetworkWriter writer)
    {
        writer.Write(_inventory.gameObject);
        writer.Write((int)_equipment);
    }

    public override void Deserialize(NetworkReader reader)
    {
        _inventory = reader.ReadGameObject()?.GetComponent<Inventory>();
        _equipment = (EquipmentIndex)reader.ReadInt32();
    }

    public override void Handle()
    {
        if (_inventory) _inventory.SetEquipmentIndex(_equipment);
    }
}

/// <summary>The user's master takes the body and respawns in it where it stood.</summary>
public class SetBodyMessage : AeroltMessage
{
    private NetworkUser _user;
    private BodyIndex _body;

    public SetBodyMessage() { }

    public SetBodyMessage(NetworkUser user, CharacterBody body)
    {
        _user = user;
        // Only the body's catalog index is stored and sent; Handle looks the prefab up again.
        _body = body.bodyIndex;
    }

    public override void Serialize(NetworkWriter writer)
    {
        writer.Write(_user.gameObject);
        writer.Write((int)_body);
    }

    public override void Deserialize(NetworkReader reader)
    {
        _user = reader.ReadGameObject()?.GetComponent<NetworkUser>();
        _body = (BodyIndex)reader.ReadInt32();
    }

    public override void Handle()
    {
        GameObject bodyPrefab = BodyCatalog.GetBodyPrefab(_body);
        if (!_user || !_user.master || !bodyPrefab) return;
        CharacterMaster master = _user.master;
        master.bodyPrefab = bodyPrefab;
        CharacterBody old = master.GetBody();
        // The new body appears where the old one stood, or at the world origin if there is no
        // current body.
        master.Respawn(old ? old.transform.position : default);
    }
}

/// <summary>Sets one public float field of a body, such as its base damage.</summary>
public class BodyStatMessage : AeroltMessage
{
    private CharacterBody _body;
    private string _field;
    private float _value;

    public BodyStatMessage() { }

    public BodyStatMessage(CharacterBody body, string field, float value)
    {
        _body = body;
        _field = field;
        _value = value;
    }

    public override void Serialize(NetworkWriter writer)
    {
        writer.Write(_body.gameObject);
        writer.Write(_field);
        writer.Write(_value);
    }

    public override void Deserialize(NetworkReader reader)
    {
        _body = reader.ReadGameObject()?.GetComponent<CharacterBody>();
        _field = reader.ReadString();
        _value = reader.ReadSingle();
    }

    public override void Handle()
    {
        // Only a public instance field of type float is set; any other name or type is ignored.
        FieldInfo field = typeof(CharacterBody).GetField(_field, BindingFlags.Public | BindingFlags.Instance);
        if (_body && field?.FieldType == typeof(float)) field.SetValue(_body, _value);
    }
}

/// <summary>Switches god mode on the body of the player.</summary>
public class GodModeMessage : AeroltMessage
{
    private NetworkUser _user;
    private bool _on;

    public GodModeMessage() { }

    public GodModeMessage(NetworkUser user, bool on)
    {
        _user = user;
        _on = on;
    }

    public override void Serialize(NetworkWriter writer)
    {
        writer.Write(_user.gameObject);
        writer.Write(_on);
    }

    public override void Deserialize(NetworkReader reader)
    {
        _user = reader.ReadGameObject()?.GetComponent<NetworkUser>();
        _on = reader.ReadBoolean();
    }

    public override void Handle()
    {
        // This acts on the user's current body. With no master or no body, nothing changes.
        CharacterBody body = _user && _user.master ? _user.master.GetBody() : null;
        if (body) body.healthComponent.godMode = _on;
    }
}
