// Stand-in for Unity Netcode for GameObjects. One process plays every peer: NetworkManager.Singleton's
// LocalClientId says whose side runs now, and a named message runs the handler registered under its name
// with LocalClientId set to the receiver. A peer does not receive its own message.
// `ConnectClient` is the stand-in's own: a client joins.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using UnityEngine;

namespace Unity.Collections
{
    /// <summary>
    /// Buffers hold the raw bytes of unmanaged values in write order and are read back from a
    /// moving position, and each spawn takes the next object id from the manager.
    /// </summary>
    public enum Allocator { Temp, TempJob, Persistent }
}

namespace Unity.Netcode
{
    public enum NetworkDelivery { Reliable, ReliableSequenced }

    public delegate void HandleNamedMessageDelegate(ulong senderClientId, FastBufferReader messagePayload);

    public class NetworkManager
    {
        public const ulong ServerClientId = 0;
        public static NetworkManager Singleton { get; private set; }
        private readonly List<ulong> connected = new List<ulong>();
        internal ulong nextObjectId = 1;

        public NetworkManager() { CustomMessagingManager = new CustomMessagingManager(this); }

        public CustomMessagingManager CustomMessagingManager { get; }
        public ulong LocalClientId { get; set; }
        private bool listening;
        public bool IsServer => listening && LocalClientId == ServerClientId;
        public IReadOnlyList<ulong> ConnectedClientsIds => connected;
        public event Action<ulong> OnClientConnectedCallback;

        public bool StartHost()
        {
            Singleton = this;
            listening = true;
            connected.Add(LocalClientId = ServerClientId);
            return true;
        }

        public void ConnectClient(ulong clientId)
        {
            connected.Add(clientId);
            OnClientConnectedCallback?.Invoke(clientId);
        }
    }

    public class CustomMessagingManager
    {
        private readonly NetworkManager manager;
        private readonly Dictionary<string, HandleNamedMessageDelegate> handlers = new Dictionary<string, HandleNamedMessageDelegate>();

        internal CustomMessagingManager(NetworkManager manager) { this.manager = manager; }

        public void RegisterNamedMessageHandler(string name, HandleNamedMessageDelegate callback) => handlers[name] = callback;
        public void UnregisterNamedMessageHandler(string name) => handlers.Remove(name);

        public void SendNamedMessage(string messageName, ulong clientId, FastBufferWriter messageStream, NetworkDelivery networkDelivery = NetworkDelivery.ReliableSequenced)
        {
            ulong sender = manager.LocalClientId;
            if (clientId == sender || !handlers.TryGetValue(messageName, out var handler)) return;
            manager.LocalClientId = clientId;
            try { handler(sender, new FastBufferReader { bytes = messageStream.bytes.ToArray() }); }
            finally { manager.LocalClientId = sender; }
        }

        public void SendNamedMessageToAll(string messageName, FastBufferWriter messageStream, NetworkDelivery networkDelivery = NetworkDelivery.ReliableSequenced)
        {
            foreach (ulong clientId in manager.ConnectedClientsIds.ToList()) SendNamedMessage(messageName, clientId, messageStream, networkDelivery);
        }
    }

    public struct FastBufferWriter(int size, Collections.Allocator allocator) : IDisposable
    {
        internal readonly List<byte> bytes = new List<byte>(size);
        /// <summary>
        /// Grows as needed, unlike Unity Netcode's writer, which throws OverflowException once a
        /// write passes its size; Dispose frees nothing here.
        /// </summary>
        public void WriteValueSafe<T>(in T value) where T : unmanaged => bytes.AddRange(MemoryMarshal.AsBytes(new[] { value }.AsSpan()).ToArray());
        public void Dispose() { }
    }

    public struct FastBufferReader
    {
        internal byte[] bytes;
        private int position;

        public void ReadValueSafe<T>(out T value) where T : unmanaged
        {
            value = MemoryMarshal.Read<T>(bytes.AsSpan(position));
            position += Marshal.SizeOf<T>();
        }
    }

    public class NetworkObject : Component
    {
        public ulong NetworkObjectId { get; private set; }
        public bool IsSpawned { get; private set; }
        public ulong OwnerClientId { get; set; }

        /// <summary>
        /// Spawns on any peer, while Unity Netcode throws NotServerException when a client calls
        /// Spawn.
        /// </summary>
        public void Spawn(bool destroyWithScene = false)
        {
            NetworkObjectId = NetworkManager.Singleton.nextObjectId++;
            IsSpawned = true;
        }

        public void Despawn(bool destroy = true)
        {
            IsSpawned = false;
            if (destroy) Destroy(gameObject);
        }
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        public NetworkObject NetworkObject => GetComponent<NetworkObject>();
        public bool IsSpawned => NetworkObject != null && NetworkObject.IsSpawned;
        public ulong NetworkObjectId => IsSpawned ? NetworkObject.NetworkObjectId : 0;
        public bool IsServer => NetworkManager.Singleton != null && NetworkManager.Singleton.IsServer;
        public bool IsOwner => IsSpawned && NetworkObject.OwnerClientId == NetworkManager.Singleton.LocalClientId;
    }
}
