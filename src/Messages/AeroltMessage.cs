using System;
using System.IO;
using Aerolt.Managers;
using UnityEngine.Networking;

namespace Aerolt.Messages;

/// <summary>
/// An action sent to the server. Serialize and Deserialize carry its values: a spawned object by
/// its network id, a catalog entry by its index. Handle does the action where it runs.
/// </summary>
public abstract class AeroltMessage : MessageBase
{
    public abstract void Handle();

    /// <summary>On the server this handles at once; a client sends it to the server.</summary>
    public void SendToServer()
    {
        if (NetworkServer.active) Handle();
        else ClientScene.readyConnection.Send(NetworkManager.ToServer, new Envelope(this));
    }

    /// <summary>Handled on the server and on every client; a client asks the server to pass it on.</summary>
    public void SendToEveryone()
    {
        if (!NetworkServer.active)
        {
            ClientScene.readyConnection.Send(NetworkManager.ToEveryone, new Envelope(this));
            return;
        }
        Handle();
        SendToClients();
    }

    internal void SendToClients() => NetworkServer.SendToAll(NetworkManager.ToClients, new Envelope(this));

    /// <summary>Makes the message a reader holds: only Aerolt's own message types are made.</summary>
    internal static AeroltMessage Read(NetworkReader reader)
    {
        Type type = typeof(AeroltMessage).Assembly.GetType(reader.ReadString());
        if (type == null || type.IsAbstract || !typeof(AeroltMessage).IsAssignableFrom(type))
            throw new InvalidDataException("Not an Aerolt message.");
        var message = (AeroltMessage)Activator.CreateInstance(type);
        message.Deserialize(reader);
        return message;
    }

    /// <summary>Writes the message's type before its values, so the far end knows what to make.</summary>
    private class Envelope : MessageBase
    {
        private readonly AeroltMessage _message;

        public Envelope(AeroltMessage message) => _message = message;

        public override void Serialize(NetworkWriter writer)
        {
            writer.Write(_message.GetType().FullName);
            _message.Serialize(writer);
        }
    }
}
