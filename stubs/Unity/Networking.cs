// Stand-in for Unity's networking (UnityEngine.Networking). The example's one process either hosts
// the run or, after `client on`, is a client of it: then its messages are written to bytes and
// carried over a loopback to the server's handlers, which read them back and run as on the host.
using System.Collections.Generic;
using System.IO;

namespace UnityEngine.Networking
{
    public class NetworkIdentity : MonoBehaviour
    {
        public uint netId;
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        public uint netId => GetComponent<NetworkIdentity>()?.netId ?? 0;
    }

    public abstract class MessageBase
    {
        public virtual void Serialize(NetworkWriter writer) { }
        public virtual void Deserialize(NetworkReader reader) { }
    }

    public delegate void NetworkMessageDelegate(NetworkMessage netMsg);

    public class NetworkMessage
    {
        public NetworkReader reader;
    }

    public class NetworkConnection
    {
        private readonly Dictionary<short, NetworkMessageDelegate> _handlers;
        private readonly bool _toServer;

        internal NetworkConnection(Dictionary<short, NetworkMessageDelegate> handlers, bool toServer)
        {
            _handlers = handlers;
            _toServer = toServer;
        }

        /// <summary>Writes the message and hands its bytes to the far end's handler.</summary>
        public bool Send(short msgType, MessageBase msg)
        {
            var writer = new NetworkWriter();
            msg.Serialize(writer);
            if (!_handlers.TryGetValue(msgType, out NetworkMessageDelegate handler)) return false;
            bool was = NetworkServer.active;
            NetworkServer.active = _toServer;
            try { handler(new NetworkMessage { reader = new NetworkReader(writer.ToArray()) }); }
            finally { NetworkServer.active = was; }
            return true;
        }
    }

    public static class NetworkServer
    {
        internal static readonly Dictionary<short, NetworkMessageDelegate> handlers = new Dictionary<short, NetworkMessageDelegate>();
        private static readonly Dictionary<uint, GameObject> Spawned = new Dictionary<uint, GameObject>();
        private static uint _lastId;
        private static bool _hosting = true;

        /// <summary>Whether the code now running runs on the server.</summary>
        public static bool active { get; internal set; } = true;

        /// <summary>Stand-in only: whether this process hosts the run; the host's `client on` clears it.</summary>
        public static bool hosting { get => _hosting; set => active = _hosting = value; }

        public static void RegisterHandler(short msgType, NetworkMessageDelegate handler) => handlers[msgType] = handler;

        public static void Spawn(GameObject obj)
        {
            NetworkIdentity identity = obj.GetComponent<NetworkIdentity>() ?? obj.AddComponent<NetworkIdentity>();
            identity.netId = ++_lastId;
            Spawned[identity.netId] = obj;
        }

        public static GameObject FindLocalObject(uint netId) => Spawned.TryGetValue(netId, out GameObject obj) && obj ? obj : null;

        /// <summary>Sends to every remote client: the one on the loopback while this process is a client.</summary>
        public static void SendToAll(short msgType, MessageBase msg)
        {
            if (!_hosting) new NetworkConnection(NetworkClient.handlers, false).Send(msgType, msg);
        }
    }

    public static class NetworkClient
    {
        internal static readonly Dictionary<short, NetworkMessageDelegate> handlers = new Dictionary<short, NetworkMessageDelegate>();
        public static void RegisterHandler(short msgType, NetworkMessageDelegate handler) => handlers[msgType] = handler;
    }

    public static class ClientScene
    {
        /// <summary>The connection to the server.</summary>
        public static NetworkConnection readyConnection { get; } = new NetworkConnection(NetworkServer.handlers, true);
    }

    public class NetworkWriter
    {
        private readonly MemoryStream _stream = new MemoryStream();
        private readonly BinaryWriter _writer;

        public NetworkWriter() => _writer = new BinaryWriter(_stream);

        public void Write(int value) => _writer.Write(value);
        public void Write(uint value) => _writer.Write(value);
        public void Write(float value) => _writer.Write(value);
        public void Write(bool value) => _writer.Write(value);
        public void Write(string value) => _writer.Write(value ?? "");
        public void Write(Vector3 value) { Write(value.x); Write(value.y); Write(value.z); }

        /// <summary>A spawned object goes by its network id; 0 stands for none.</summary>
        public void Write(GameObject value) => Write(value ? value.GetComponent<NetworkIdentity>()?.netId ?? 0u : 0u);

        public byte[] ToArray() { _writer.Flush(); return _stream.ToArray(); }
    }

    public class NetworkReader
    {
        private readonly BinaryReader _reader;

        public NetworkReader(byte[] buffer) => _reader = new BinaryReader(new MemoryStream(buffer));

        public int ReadInt32() => _reader.ReadInt32();
        public uint ReadUInt32() => _reader.ReadUInt32();
        public float ReadSingle() => _reader.ReadSingle();
        public bool ReadBoolean() => _reader.ReadBoolean();
        public string ReadString() => _reader.ReadString();
        public Vector3 ReadVector3() => new Vector3(ReadSingle(), ReadSingle(), ReadSingle());
        public GameObject ReadGameObject() => NetworkServer.FindLocalObject(ReadUInt32());
    }
}
