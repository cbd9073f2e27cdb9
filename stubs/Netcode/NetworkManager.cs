// Stand-in for Unity's Netcode for GameObjects: the NetworkManager. The server owns the state; it
// approves clients, spawns their players and sends spawns, variable changes, poses, client RPCs
// and its time over the transport. A host is server and client in one.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Unity.Netcode.Components;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Unity.Netcode
{
    public class NetworkClient
    {
        public ulong ClientId;
        public NetworkObject PlayerObject;
    }

    public class NetworkConfig
    {
        public NetworkTransport NetworkTransport;
        public GameObject PlayerPrefab;
        public List<GameObject> Prefabs = new();
    }

    public class NetworkManager : Behaviour
    {
        public const ulong ServerClientId = 0;
        internal const uint SceneHashBase = 1_000_000;
        enum Message : byte { Hello, Approved, Refused, Spawn, Despawn, Variable, Pose, ClientRpc, ServerRpc, Time }

        public class ConnectionApprovalRequest
        {
            public ulong ClientNetworkId;
            /// <summary>
            /// Nothing fills this in the stub, so it is always empty, while Netcode for GameObjects
            /// passes the client's NetworkConfig.ConnectionData here.
            /// </summary>
            public byte[] Payload = Array.Empty<byte>();
        }

        public class ConnectionApprovalResponse
        {
            public bool Approved;
            public bool CreatePlayerObject;
            public Vector3? Position;
            public Quaternion? Rotation;
            public string Reason = "";
            /// <summary>
            /// The stub never reads this, so approval always finishes at once, while in Netcode for
            /// GameObjects a pending response waits until Pending is set back to false.
            /// </summary>
            public bool Pending;
        }

        public static NetworkManager Singleton { get; private set; }
        public NetworkConfig NetworkConfig = new();
        public Action<ConnectionApprovalRequest, ConnectionApprovalResponse> ConnectionApprovalCallback;

        [NonSerialized] readonly Dictionary<ulong, NetworkClient> m_Clients = new();
        [NonSerialized] readonly SortedDictionary<ulong, NetworkObject> m_Spawned = new();
        [NonSerialized] readonly Dictionary<NetworkTransform, (Vector3, Quaternion, Vector3)> m_SentPoses = new();
        [NonSerialized] ulong m_NextObjectId = 1;
        [NonSerialized] double m_TimeOffset;

        public bool IsServer { get; private set; }
        public bool IsClient { get; private set; }
        public bool IsHost => IsServer && IsClient;
        public bool IsListening => IsServer || IsClient;
        public bool IsConnectedClient { get; private set; }
        public ulong LocalClientId { get; private set; }
        public IReadOnlyDictionary<ulong, NetworkClient> ConnectedClients => m_Clients;
        public IReadOnlyDictionary<ulong, NetworkObject> SpawnedObjects => m_Spawned;
        public NetworkTime ServerTime => new(IsListening ? UnityEngine.Time.timeAsDouble + m_TimeOffset : 0);
        /// <summary>
        /// In this stub local time is the same as server time, while in Netcode for GameObjects a
        /// client's local time runs ahead of its server time.
        /// </summary>
        public NetworkTime LocalTime => ServerTime;

        internal override void OnEngineAwake()
        {
            Singleton = this;
            Engine.onFrameStart += Receive;
            Engine.onFrameEnd += SendChanges;
            Engine.onReset += Reset;
        }

        internal override void OnEngineDestroy()
        {
            Engine.onFrameStart -= Receive;
            Engine.onFrameEnd -= SendChanges;
            Engine.onReset -= Reset;
            if (Singleton == this) Singleton = null;
        }

        void Reset() => Shutdown();

        public bool StartServer() => StartServer(false);

        public bool StartHost() => StartServer(true);

        bool StartServer(bool host)
        {
            if (IsListening || !NetworkConfig.NetworkTransport.StartServer()) return false;
            IsServer = true;
            // A host is its own client already while the scene's objects spawn, as in NGO's StartHost.
            IsClient = host;
            LocalClientId = ServerClientId;
            m_TimeOffset = -UnityEngine.Time.timeAsDouble;
            NameObjects();
            foreach (var sceneObject in SceneObjects()) SpawnOnServer(sceneObject, ServerClientId, false);
            if (host) Approve(ServerClientId);
            return true;
        }

        public bool StartClient()
        {
            if (IsListening) return false;
            NameObjects();
            if (!NetworkConfig.NetworkTransport.StartClient()) return false;
            IsClient = true;
            NetworkConfig.NetworkTransport.Send(ServerClientId, Write(Message.Hello, _ => { }));
            return true;
        }

        /// <summary>
        /// The stub ignores discardMessageQueue, while in Netcode for GameObjects false lets queued
        /// messages go out before the transport closes.
        /// </summary>
        public void Shutdown(bool discardMessageQueue = false)
        {
            if (!IsListening) return;
            NetworkConfig.NetworkTransport.Shutdown();
            foreach (var networkObject in m_Spawned.Values.Reverse().ToList()) Despawn(networkObject, !networkObject.IsSceneObject);
            m_Clients.Clear();
            m_SentPoses.Clear();
            IsServer = IsClient = IsConnectedClient = false;
            LocalClientId = 0;
        }

        /// <summary>
        /// A client joining in this process: approval runs as for one that came over the transport,
        /// and what is sent to it is dropped. Null when refused.
        /// </summary>
        public ulong? ConnectClientInProcess() => IsServer ? Approve(NetworkConfig.NetworkTransport.AddInProcessClient()) : null;

        public void DisconnectClient(ulong clientId)
        {
            NetworkConfig.NetworkTransport.DisconnectRemoteClient(clientId);
            ClientLeft(clientId);
        }

        IEnumerable<GameObject> Prefabs => new[] { NetworkConfig.PlayerPrefab }.Concat(NetworkConfig.Prefabs);

        // Prefabs are numbered by their place in the config, scene objects by their place in the scene.
        void NameObjects()
        {
            var prefabs = Prefabs.ToList();
            // Each hash is the prefab's position in the list plus one, so the player prefab is 1.
            // Netcode for GameObjects instead derives GlobalObjectIdHash from the asset or scene
            // object when the project is edited, so these numbers do not match the real ones.
            for (var i = 0; i < prefabs.Count; i++) prefabs[i].GetComponent<NetworkObject>().GlobalObjectIdHash = (uint)i + 1;
            var index = SceneHashBase;
            foreach (var sceneObject in Engine.Live<NetworkObject>().Where(o => o.GlobalObjectIdHash == 0 || o.IsSceneObject))
                sceneObject.GlobalObjectIdHash = index++;
        }

        IEnumerable<NetworkObject> SceneObjects() => Engine.Live<NetworkObject>().Where(o => o.IsSceneObject && !o.IsSpawned).ToList();

        ulong? Approve(ulong clientId)
        {
            var request = new ConnectionApprovalRequest { ClientNetworkId = clientId };
            var response = new ConnectionApprovalResponse { Approved = true, CreatePlayerObject = true };
            // The stub calls this whenever it is set, while Netcode for GameObjects calls it only
            // when NetworkConfig.ConnectionApproval is turned on.
            ConnectionApprovalCallback?.Invoke(request, response);
            if (!response.Approved)
            {
                Debug.Log($"Client {clientId} refused: {response.Reason}");
                if (clientId == ServerClientId) return null;
                NetworkConfig.NetworkTransport.Send(clientId, Write(Message.Refused, w => w.Write(response.Reason ?? "")));
                NetworkConfig.NetworkTransport.DisconnectRemoteClient(clientId);
                return null;
            }
            // What is still unsent goes to the others first; the newcomer gets everything as it is now.
            FlushSpawns();
            var client = m_Clients[clientId] = new NetworkClient { ClientId = clientId };
            if (clientId != ServerClientId)
            {
                SendToClient(clientId, Write(Message.Approved, w =>
                {
                    w.Write(clientId);
                    w.Write(ServerTime.Time);
                }));
                foreach (var networkObject in m_Spawned.Values) SendToClient(clientId, SpawnMessage(networkObject));
            }
            if (response.CreatePlayerObject && NetworkConfig.PlayerPrefab != null)
            {
                var player = Object.Instantiate(NetworkConfig.PlayerPrefab, response.Position ?? Vector3.zero,
                    response.Rotation ?? Quaternion.identity);
                client.PlayerObject = player.GetComponent<NetworkObject>();
                client.PlayerObject.SpawnAsPlayerObject(clientId);
            }
            return clientId;
        }

        void ClientLeft(ulong clientId)
        {
            if (!m_Clients.Remove(clientId, out var client)) return;
            Debug.Log($"Client {clientId} left");
            if (client.PlayerObject != null) Despawn(client.PlayerObject, true);
        }

        internal void SpawnOnServer(NetworkObject networkObject, ulong ownerId, bool isPlayer)
        {
            if (!IsServer || networkObject.IsSpawned) return;
            networkObject.NetworkObjectId = m_NextObjectId++;
            networkObject.m_Announced = false;
            Spawned(networkObject, ownerId, isPlayer);
        }

        void Spawned(NetworkObject networkObject, ulong ownerId, bool isPlayer)
        {
            networkObject.OwnerClientId = ownerId;
            networkObject.IsPlayerObject = isPlayer;
            networkObject.IsSpawned = true;
            m_Spawned[networkObject.NetworkObjectId] = networkObject;
            foreach (var behaviour in networkObject.Behaviours) Call(behaviour.OnNetworkSpawn);
        }

        internal void Despawn(NetworkObject networkObject, bool destroy)
        {
            if (!networkObject.IsSpawned) return;
            foreach (var behaviour in networkObject.Behaviours) Call(behaviour.OnNetworkDespawn);
            networkObject.IsSpawned = false;
            m_Spawned.Remove(networkObject.NetworkObjectId);
            foreach (var networkTransform in networkObject.Transforms) m_SentPoses.Remove(networkTransform);
            if (IsServer && networkObject.m_Announced)
                SendToClients(Write(Message.Despawn, w => w.Write(networkObject.NetworkObjectId)));
            if (destroy) Object.Destroy(networkObject.gameObject);
        }

        static void Call(Action callback)
        {
            try { callback(); }
            catch (Exception e) { Debug.LogException(e); }
        }

        IEnumerable<ulong> RemoteClients => m_Clients.Keys.Where(id => id != ServerClientId).ToList();

        void SendToClient(ulong clientId, byte[] message) => NetworkConfig.NetworkTransport.Send(clientId, message);

        void SendToClients(byte[] message, IEnumerable<ulong> targets = null)
        {
            foreach (var clientId in RemoteClients)
                if (targets == null || targets.Contains(clientId)) SendToClient(clientId, message);
        }

        byte[] SpawnMessage(NetworkObject networkObject) => Write(Message.Spawn, w =>
        {
            w.Write(networkObject.NetworkObjectId);
            w.Write(networkObject.GlobalObjectIdHash);
            w.Write(networkObject.OwnerClientId);
            w.Write(networkObject.IsPlayerObject);
            Codec.Write(w, typeof(Vector3), networkObject.transform.position);
            Codec.Write(w, typeof(Quaternion), networkObject.transform.rotation);
            networkObject.WriteVariables(w);
        });

        // Spawns not yet announced go first, then changed variables, so a client sees state in the order it was made.
        void FlushSpawns()
        {
            foreach (var networkObject in m_Spawned.Values.Where(o => !o.m_Announced).ToList())
            {
                networkObject.m_Announced = true;
                SendToClients(SpawnMessage(networkObject));
            }
            foreach (var networkObject in m_Spawned.Values)
            foreach (var behaviour in networkObject.Behaviours)
            {
                var variables = behaviour.Variables;
                for (var i = 0; i < variables.Length; i++)
                {
                    if (!variables[i].m_Dirty) continue;
                    variables[i].m_Dirty = false;
                    SendToClients(Write(Message.Variable, w =>
                    {
                        w.Write(networkObject.NetworkObjectId);
                        w.Write(behaviour.Index);
                        w.Write(i);
                        Codec.Write(w, variables[i].ValueType, variables[i].BoxedValue);
                    }));
                }
            }
        }

        void SendChanges()
        {
            if (!IsServer) return;
            FlushSpawns();
            foreach (var networkObject in m_Spawned.Values)
            {
                var transforms = networkObject.Transforms;
                for (var i = 0; i < transforms.Length; i++)
                {
                    var t = transforms[i].transform;
                    var pose = (t.localPosition, t.localRotation, t.localScale);
                    if (m_SentPoses.TryGetValue(transforms[i], out var sent) && sent == pose) continue;
                    m_SentPoses[transforms[i]] = pose;
                    SendToClients(Write(Message.Pose, w =>
                    {
                        w.Write(networkObject.NetworkObjectId);
                        w.Write(i);
                        Codec.Write(w, typeof(Vector3), pose.localPosition);
                        Codec.Write(w, typeof(Quaternion), pose.localRotation);
                        Codec.Write(w, typeof(Vector3), pose.localScale);
                    }));
                }
            }
            SendToClients(Write(Message.Time, w => w.Write(ServerTime.Time)));
        }

        internal void SendServerRpc(NetworkBehaviour behaviour, string method, object[] args) =>
            NetworkConfig.NetworkTransport.Send(ServerClientId, RpcMessage(Message.ServerRpc, behaviour, method, args));

        internal void SendClientRpc(NetworkBehaviour behaviour, string method, object[] args, IReadOnlyList<ulong> targets)
        {
            FlushSpawns();
            SendToClients(RpcMessage(Message.ClientRpc, behaviour, method, args), targets);
        }

        static byte[] RpcMessage(Message type, NetworkBehaviour behaviour, string method, object[] args) => Write(type, w =>
        {
            w.Write(behaviour.NetworkObjectId);
            w.Write(behaviour.Index);
            w.Write(method);
            var parameters = NetworkBehaviour.FindRpc(behaviour.GetType(), method).GetParameters();
            for (var i = 0; i < parameters.Length; i++) Codec.Write(w, parameters[i].ParameterType, args[i]);
        });

        static byte[] Write(Message type, Action<BinaryWriter> body)
        {
            var stream = new MemoryStream();
            using (var writer = new BinaryWriter(stream))
            {
                writer.Write((byte)type);
                body(writer);
            }
            return stream.ToArray();
        }

        void Receive()
        {
            foreach (var (clientId, data) in NetworkConfig.NetworkTransport.Poll())
            {
                if (!IsListening) return;
                try
                {
                    if (data == null) Disconnected(clientId);
                    else Handle(clientId, new BinaryReader(new MemoryStream(data)));
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        void Disconnected(ulong clientId)
        {
            if (IsServer) ClientLeft(clientId);
            else
            {
                Debug.Log("Disconnected from the server");
                Shutdown();
            }
        }

        void Handle(ulong sender, BinaryReader reader)
        {
            var type = (Message)reader.ReadByte();
            if (IsServer)
            {
                if (type == Message.Hello) Approve(sender);
                else if (type == Message.ServerRpc && m_Clients.ContainsKey(sender)) HandleRpc(reader, sender);
                return;
            }
            switch (type)
            {
                case Message.Approved:
                    LocalClientId = reader.ReadUInt64();
                    m_TimeOffset = reader.ReadDouble() - UnityEngine.Time.timeAsDouble;
                    IsConnectedClient = true;
                    Debug.Log($"Connected as client {LocalClientId}");
                    break;
                case Message.Refused:
                    Debug.Log($"Connection refused: {reader.ReadString()}");
                    Shutdown();
                    break;
                case Message.Spawn:
                    SpawnOnClient(reader);
                    break;
                case Message.Despawn:
                    if (m_Spawned.TryGetValue(reader.ReadUInt64(), out var despawned)) Despawn(despawned, !despawned.IsSceneObject);
                    break;
                case Message.Variable:
                    if (!m_Spawned.TryGetValue(reader.ReadUInt64(), out var owner)) break;
                    var variable = owner.Behaviours[reader.ReadInt32()].Variables[reader.ReadInt32()];
                    variable.BoxedValue = Codec.Read(reader, variable.ValueType);
                    break;
                case Message.Pose:
                    if (!m_Spawned.TryGetValue(reader.ReadUInt64(), out var moved)) break;
                    var t = moved.Transforms[reader.ReadInt32()].transform;
                    t.localPosition = (Vector3)Codec.Read(reader, typeof(Vector3));
                    t.localRotation = (Quaternion)Codec.Read(reader, typeof(Quaternion));
                    t.localScale = (Vector3)Codec.Read(reader, typeof(Vector3));
                    break;
                case Message.ClientRpc:
                    HandleRpc(reader, ServerClientId);
                    break;
                case Message.Time:
                    m_TimeOffset = reader.ReadDouble() - UnityEngine.Time.timeAsDouble;
                    break;
            }
        }

        void SpawnOnClient(BinaryReader reader)
        {
            var id = reader.ReadUInt64();
            var hash = reader.ReadUInt32();
            var ownerId = reader.ReadUInt64();
            var isPlayer = reader.ReadBoolean();
            var position = (Vector3)Codec.Read(reader, typeof(Vector3));
            var rotation = (Quaternion)Codec.Read(reader, typeof(Quaternion));
            var networkObject = Engine.Live<NetworkObject>().FirstOrDefault(o => o.IsSceneObject && o.GlobalObjectIdHash == hash);
            if (networkObject == null)
            {
                var prefab = Prefabs.First(p => p.GetComponent<NetworkObject>().GlobalObjectIdHash == hash);
                networkObject = Object.Instantiate(prefab, position, rotation).GetComponent<NetworkObject>();
            }
            networkObject.NetworkObjectId = id;
            networkObject.ReadVariables(reader);
            Spawned(networkObject, ownerId, isPlayer);
        }

        // The server runs a client's ServerRpc only for an object that client owns.
        void HandleRpc(BinaryReader reader, ulong sender)
        {
            if (!m_Spawned.TryGetValue(reader.ReadUInt64(), out var networkObject)) return;
            var behaviour = networkObject.Behaviours[reader.ReadInt32()];
            var method = NetworkBehaviour.FindRpc(behaviour.GetType(), reader.ReadString());
            var args = method.GetParameters().Select(p => Codec.Read(reader, p.ParameterType)).ToArray();
            var serverRpc = method.GetCustomAttributes(typeof(ServerRpcAttribute), false).FirstOrDefault() as ServerRpcAttribute;
            if (IsServer && (serverRpc == null || serverRpc.RequireOwnership && networkObject.OwnerClientId != sender)) return;
            try { method.Invoke(behaviour, args); }
            catch (System.Reflection.TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }
    }
}
