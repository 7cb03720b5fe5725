using System;
using Aerolt.Enums;
using Aerolt.Helpers;
using Aerolt.Messages;
using UnityEngine.Networking;
using ZioConfigFile;

namespace Aerolt.Managers;

/// <summary>
/// Carries the messages between the machines and keeps the Host Only switch. The host runs its own
/// actions at once, so every message that reaches the server's handlers comes from a client.
/// </summary>
public static class NetworkManager
{
    public const short ToServer = 4810, ToEveryone = 4811, ToClients = 4812;

    private static ZioConfigEntry<bool> _hostOnly;

    /// <summary>Raised when HostOnly changes value.</summary>
    public static event Action<bool> HostOnlyChanged;

    /// <summary>While on, the server ignores every message from a client.</summary>
    public static bool HostOnly
    {
        get => _hostOnly.Value;
        set
        {
            if (_hostOnly.Value == value) return;
            _hostOnly.Value = value;
            HostOnlyChanged?.Invoke(value);
        }
    }

    public static void Initialize()
    {
        _hostOnly = Load.ConfigFile.Bind("Network", "Host Only", false, "Ignore Aerolt actions sent by clients.");
        NetworkServer.RegisterHandler(ToServer, netMsg => OnServer(netMsg, false));
        NetworkServer.RegisterHandler(ToEveryone, netMsg => OnServer(netMsg, true));
        NetworkClient.RegisterHandler(ToClients, netMsg => AeroltMessage.Read(netMsg.reader).Handle());
    }

    private static void OnServer(NetworkMessage netMsg, bool everyone)
    {
        AeroltMessage message = AeroltMessage.Read(netMsg.reader);
        if (HostOnly)
        {
            Tools.Log(LogLevel.Warning, $"Host Only: ignored {message.GetType().Name} from a client.");
            return;
        }
        message.Handle();
        if (everyone) message.SendToClients();
    }
}
