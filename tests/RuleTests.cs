/*
 * These tests run inside the process after the static constructor gives the game in-memory cloud
 * storage and then starts the plug-in by adding Load to an object named like the loader's manager.
 * One test writes each kind of message to bytes, reads them into a fresh instance of the same type
 * and checks that the copy writes the same bytes. Another sends a forged message whose type name
 * is not a message and expects InvalidDataException. The last builds the settings section and
 * checks that its HostOnly toggle follows the static setting.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Aerolt.Managers;
using Aerolt.Messages;
using Aerolt.UI.Sections;
using RoR2;
using RoR2.ContentManagement;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Zio.FileSystems;

namespace Aerolt.Tests;

/// <summary>The rules the jobs rest on, checked inside this process with the plug-in started as the loader starts it.</summary>
public class RuleTests
{
    static RuleTests()
    {
        // Storage is replaced before Load is added, so it is already in place when the plug-in
        // starts.
        RoR2Application.cloudStorage = new MemoryFileSystem();
        new GameObject("BepInEx_Manager").AddComponent<Load>();
    }

    private static byte[] Bytes(MessageBase message)
    {
        var writer = new NetworkWriter();
        message.Serialize(writer);
        return writer.ToArray();
    }

    [Fact]
    public void EachMessageComesBackWholeFromItsBytes()
    {
        var item = ScriptableObject.CreateInstance<ItemDef>();
        ContentManager._itemDefs = [item];
        var player = new GameObject("Player", typeof(Inventory), typeof(CharacterBody), typeof(NetworkUser));
        NetworkServer.Spawn(player);
        var card = ScriptableObject.CreateInstance<InteractableSpawnCard>();
        card.name = "iscChest";
        // The card is stored under SpawnCardFolder plus the name given to it just above,
        // "iscChest".
        Resources.assets[InteractableSpawnMessage.SpawnCardFolder + "/iscChest"] = card;
        var inventory = player.GetComponent<Inventory>();
        var body = player.GetComponent<CharacterBody>();
        var user = player.GetComponent<NetworkUser>();

        AeroltMessage[] messages =
        [
            new SetItemCountMessage(inventory, new Dictionary<ItemDef, int> { { item, 3 } }),
            new SetBuffCountMessage(body, new Dictionary<BuffIndex, uint> { { (BuffIndex)1, 2 } }),
            new SetEquipmentMessage(inventory, (EquipmentIndex)1), new SetBodyMessage(user, body),
            new BodyStatMessage(body, "baseDamage", 2.5f), new GodModeMessage(user, true), new KillAllTeamMessage(TeamIndex.Void),
            new MonsterSpawnMessage("WispMaster", "WispBody", new Vector3(1, 2, 3), TeamIndex.Lunar, (EquipmentIndex)2, true,
                new Dictionary<ItemDef, uint> { { item, 4 } }),
            new SceneChangeMessage(), new SceneChangeMessage((SceneIndex)2), new TeleporterChargeMessage(), new PortalSpawnMessage("void"),
            new InteractableSpawnMessage(card, new Vector3(4, 0, 2)), new TimeScaleMessage(0.5f),
        ];
        foreach (AeroltMessage message in messages)
        {
            byte[] bytes = Bytes(message);
            // Every message type needs a public parameterless constructor, or CreateInstance
            // throws here.
            var copy = (AeroltMessage)Activator.CreateInstance(message.GetType())!;
            copy.Deserialize(new NetworkReader(bytes));
            // Comparing the bytes written again checks the round trip without equality on each
            // message, because a field that Deserialize dropped would change the copy's bytes.
            Assert.Equal(bytes, Bytes(copy));
        }
    }

    /// <summary>Writes another type's name where a message's belongs.</summary>
    private class Forged : MessageBase
    {
        /// <summary>
        /// Load is a real type but not a message, so its name resolves and must still be refused.
        /// </summary>
        public override void Serialize(NetworkWriter writer) => writer.Write(typeof(Load).FullName);
    }

    [Fact]
    public void TheServerMakesOnlyAeroltMessagesFromWhatArrives()
    {
        // Assert.Throws only sees the exception if it is raised within the Send call itself.
        Assert.Throws<InvalidDataException>(() => ClientScene.readyConnection.Send(NetworkManager.ToServer, new Forged()));
    }

    [Fact]
    public void HostOnlyToggleFollowsAChangeMadeElsewhere()
    {
        new SettingsSection().Build(new GameObject("Content", typeof(RectTransform)));
        // Single throws unless exactly one toggle named HostOnly exists in the scene.
        Toggle toggle = UnityEngine.Object.FindObjectsOfType<Toggle>().Single(t => t.name == "HostOnly");

        // The setting is changed directly, not through the toggle, so isOn can only change if the
        // toggle follows the setting.
        NetworkManager.HostOnly = true;
        Assert.True(toggle.isOn);
        NetworkManager.HostOnly = false;
        Assert.False(toggle.isOn);
    }
}
