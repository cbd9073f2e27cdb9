// Stand-in for Unity's Netcode for GameObjects: network objects and behaviours, network
// variables and RPCs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Unity.Netcode.Components;
using UnityEngine;

namespace Unity.Netcode
{
    [AttributeUsage(AttributeTargets.Method)]
    public class ServerRpcAttribute : Attribute
    {
        public bool RequireOwnership = true;
    }

    [AttributeUsage(AttributeTargets.Method)] public class ClientRpcAttribute : Attribute { }

    public struct ClientRpcSendParams
    {
        public IReadOnlyList<ulong> TargetClientIds;
    }

    public struct ClientRpcParams
    {
        public ClientRpcSendParams Send;
    }

    public enum NetworkVariableReadPermission { Everyone, Owner }
    public enum NetworkVariableWritePermission { Server, Owner }

    public abstract class NetworkVariableBase
    {
        internal bool m_Dirty;
        internal abstract Type ValueType { get; }
        internal abstract object BoxedValue { get; set; }
    }

    public class NetworkVariable<T> : NetworkVariableBase
    {
        T m_Value;

        /// <summary>
        /// The stub ignores readPerm and writePerm: Value has no permission check, and every remote
        /// client gets each change, unlike Netcode for GameObjects, which enforces both
        /// permissions.
        /// </summary>
        public NetworkVariable(T value = default,
            NetworkVariableReadPermission readPerm = NetworkVariableReadPermission.Everyone,
            NetworkVariableWritePermission writePerm = NetworkVariableWritePermission.Server) => m_Value = value;

        /// <summary>The server writes; a change is sent to the clients at the end of the frame.</summary>
        public T Value
        {
            get => m_Value;
            set
            {
                if (EqualityComparer<T>.Default.Equals(value, m_Value)) return;
                m_Value = value;
                m_Dirty = true;
            }
        }

        internal override Type ValueType => typeof(T);
        internal override object BoxedValue { get => m_Value; set => m_Value = (T)value; }
    }

    public struct NetworkTime
    {
        public NetworkTime(double time) => Time = time;
        public double Time { get; }
        public float TimeAsFloat => (float)Time;
    }

    public class NetworkObject : Behaviour
    {
        /// <summary>Names the prefab or scene object, so a client makes the same object the server spawned.</summary>
        public uint GlobalObjectIdHash;
        [NonSerialized] internal NetworkBehaviour[] m_Behaviours;
        [NonSerialized] NetworkTransform[] m_Transforms;
        [NonSerialized] internal bool m_Announced;

        public ulong NetworkObjectId { get; internal set; }
        public ulong OwnerClientId { get; internal set; }
        public bool IsSpawned { get; internal set; }
        public bool IsPlayerObject { get; internal set; }
        public bool IsSceneObject => GlobalObjectIdHash >= NetworkManager.SceneHashBase;
        public NetworkManager NetworkManager => NetworkManager.Singleton;
        public bool IsOwner => IsSpawned && NetworkManager != null && OwnerClientId == NetworkManager.LocalClientId;
        public bool IsLocalPlayer => IsPlayerObject && IsOwner;

        /// <summary>
        /// The stub ignores destroyWithScene, and on a client the call silently does nothing, while
        /// Netcode for GameObjects throws NotServerException there.
        /// </summary>
        public void Spawn(bool destroyWithScene = false) => NetworkManager.SpawnOnServer(this, NetworkManager.ServerClientId, false);
        public void SpawnAsPlayerObject(ulong clientId) => NetworkManager.SpawnOnServer(this, clientId, true);
        /// <summary>
        /// On a client this despawns the object locally without any error, while Netcode for
        /// GameObjects throws NotServerException.
        /// </summary>
        public void Despawn(bool destroy = true) => NetworkManager.Despawn(this, destroy);

        internal NetworkBehaviour[] Behaviours => m_Behaviours ??= GetComponentsInChildren<NetworkBehaviour>(true);
        internal NetworkTransform[] Transforms => m_Transforms ??= Behaviours.OfType<NetworkTransform>().ToArray();

        // Destroying a spawned object despawns it first, everywhere when on the server.
        internal override void OnEngineDestroy()
        {
            if (IsSpawned) NetworkManager.Despawn(this, false);
        }

        internal void WriteVariables(BinaryWriter writer)
        {
            foreach (var behaviour in Behaviours)
            foreach (var variable in behaviour.Variables)
            {
                Codec.Write(writer, variable.ValueType, variable.BoxedValue);
                variable.m_Dirty = false;
            }
        }

        internal void ReadVariables(BinaryReader reader)
        {
            foreach (var behaviour in Behaviours)
            foreach (var variable in behaviour.Variables)
                variable.BoxedValue = Codec.Read(reader, variable.ValueType);
        }
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        static readonly Dictionary<Type, FieldInfo[]> s_VariableFields = new();
        static readonly Dictionary<(Type, string), MethodInfo> s_Rpcs = new();
        [NonSerialized] NetworkObject m_NetworkObject;
        [NonSerialized] NetworkVariableBase[] m_Variables;

        public NetworkObject NetworkObject => m_NetworkObject ??= GetComponentInParent<NetworkObject>();
        public NetworkManager NetworkManager => NetworkManager.Singleton;
        public ulong NetworkObjectId => NetworkObject.NetworkObjectId;
        public ulong OwnerClientId => NetworkObject.OwnerClientId;
        public bool IsSpawned => NetworkObject != null && NetworkObject.IsSpawned;
        public bool IsServer => IsSpawned && NetworkManager.IsServer;
        public bool IsClient => IsSpawned && NetworkManager.IsClient;
        public bool IsHost => IsSpawned && NetworkManager.IsHost;
        public bool IsOwner => NetworkObject != null && NetworkObject.IsOwner;
        public bool IsLocalPlayer => NetworkObject != null && NetworkObject.IsLocalPlayer;

        public virtual void OnNetworkSpawn() { }
        public virtual void OnNetworkDespawn() { }

        /// <summary>Every NetworkVariable field, in declaration order from the base type down.</summary>
        internal NetworkVariableBase[] Variables
        {
            get
            {
                if (m_Variables != null) return m_Variables;
                var type = GetType();
                if (!s_VariableFields.TryGetValue(type, out var fields))
                {
                    var types = new List<Type>();
                    for (var t = type; t != typeof(NetworkBehaviour); t = t.BaseType) types.Insert(0, t);
                    s_VariableFields[type] = fields = types.SelectMany(t => t.GetFields(BindingFlags.Instance |
                            BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        .Where(f => typeof(NetworkVariableBase).IsAssignableFrom(f.FieldType)).ToArray();
                }
                return m_Variables = fields.Select(f => (NetworkVariableBase)f.GetValue(this)).ToArray();
            }
        }

        internal static MethodInfo FindRpc(Type type, string name)
        {
            if (s_Rpcs.TryGetValue((type, name), out var method)) return method;
            for (var t = type; method == null && t != null; t = t.BaseType)
                method = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic |
                                           BindingFlags.DeclaredOnly);
            return s_Rpcs[(type, name)] = method;
        }

        /// <summary>
        /// Called at the head of every RPC method by the build step. True when the call was sent
        /// elsewhere (or dropped) instead of running here.
        /// </summary>
        public bool __TrySendRpc(string method, object[] args)
        {
            var manager = NetworkManager;
            if (manager == null || !IsSpawned) return true;
            var rpc = FindRpc(GetType(), method);
            var serverRpc = rpc.GetCustomAttribute<ServerRpcAttribute>();
            if (serverRpc != null)
            {
                if (manager.IsServer) return false;
                if (serverRpc.RequireOwnership && !IsOwner)
                {
                    Debug.LogWarning($"Only the owner can call {method}");
                    return true;
                }
                manager.SendServerRpc(this, method, args);
                return true;
            }
            if (!manager.IsServer) return false;
            var targets = args.OfType<ClientRpcParams>().Select(p => p.Send.TargetClientIds).FirstOrDefault();
            manager.SendClientRpc(this, method, args, targets);
            return !manager.IsHost || targets != null && !targets.Contains(manager.LocalClientId);
        }

        internal int Index => Array.IndexOf(NetworkObject.Behaviours, this);
    }
}
