// Stand-in for Unity Transport: messages framed by length over TCP. The server listens at its
// listen address and port; a client connects to the address and port. What arrives is queued by
// background readers and handed to the NetworkManager at the head of each frame.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;

namespace Unity.Netcode
{
    public abstract class NetworkTransport : Behaviour
    {
        internal abstract bool StartServer();
        internal abstract bool StartClient();
        /// <summary>
        /// Unity's NetworkTransport.Send takes an ArraySegment&lt;byte&gt; payload and a
        /// NetworkDelivery. This stub takes a whole byte array and has no delivery mode, so every
        /// message goes over the one ordered TCP stream.
        /// </summary>
        internal abstract void Send(ulong clientId, byte[] message);
        /// <summary>What arrived since the last poll; a null message tells that the peer left.</summary>
        internal abstract List<(ulong, byte[])> Poll();
        internal abstract void DisconnectRemoteClient(ulong clientId);
        internal abstract void Shutdown();
        internal abstract ulong AddInProcessClient();
    }
}

namespace Unity.Netcode.Transports.UTP
{
    public class UnityTransport : NetworkTransport
    {
        public struct ConnectionAddressData
        {
            public string Address;
            public ushort Port;
            public string ServerListenAddress;
        }

        public ConnectionAddressData ConnectionData = new() { Address = "127.0.0.1", Port = 7777 };

        [NonSerialized] readonly Dictionary<ulong, TcpClient> m_Peers = new();
        [NonSerialized] ConcurrentQueue<(ulong, byte[])> m_Inbox = new();
        [NonSerialized] TcpListener m_Listener;
        [NonSerialized] long m_LastClientId;

        public void SetConnectionData(string ipv4Address, ushort port, string listenAddress = null)
        {
            ConnectionData = new ConnectionAddressData
            {
                Address = ipv4Address,
                Port = port,
                ServerListenAddress = listenAddress,
            };
        }

        internal override bool StartServer()
        {
            var address = ConnectionData.ServerListenAddress ?? ConnectionData.Address;
            try
            {
                m_Inbox = new ConcurrentQueue<(ulong, byte[])>();
                m_Listener = new TcpListener(IPAddress.Parse(address), ConnectionData.Port);
                m_Listener.Start();
            }
            catch (Exception e) when (e is SocketException or FormatException)
            {
                Debug.LogError($"Could not listen on {address}:{ConnectionData.Port}: {e.Message}");
                m_Listener = null;
                return false;
            }
            Debug.Log($"Listening on {address}:{((IPEndPoint)m_Listener.LocalEndpoint).Port}");
            var listener = m_Listener;
            new Thread(() =>
            {
                try
                {
                    while (true) AddPeer((ulong)Interlocked.Increment(ref m_LastClientId), listener.AcceptTcpClient());
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
            return true;
        }

        internal override bool StartClient()
        {
            m_Inbox = new ConcurrentQueue<(ulong, byte[])>();
            var tcp = new TcpClient();
            try
            {
                tcp.Connect(ConnectionData.Address, ConnectionData.Port);
            }
            catch (SocketException e)
            {
                Debug.LogError($"Could not connect to {ConnectionData.Address}:{ConnectionData.Port}: {e.Message}");
                tcp.Dispose();
                return false;
            }
            AddPeer(NetworkManager.ServerClientId, tcp);
            return true;
        }

        void AddPeer(ulong id, TcpClient tcp)
        {
            tcp.NoDelay = true;
            lock (m_Peers) m_Peers[id] = tcp;
            var inbox = m_Inbox;
            new Thread(() =>
            {
                try
                {
                    var reader = new BinaryReader(tcp.GetStream());
                    while (true) inbox.Enqueue((id, reader.ReadBytes(reader.ReadInt32())));
                }
                catch (Exception) { }
                inbox.Enqueue((id, null));
            }) { IsBackground = true }.Start();
        }

        internal override void Send(ulong clientId, byte[] message)
        {
            TcpClient tcp;
            lock (m_Peers) m_Peers.TryGetValue(clientId, out tcp);
            if (tcp == null) return;
            try
            {
                var stream = tcp.GetStream();
                stream.Write(BitConverter.GetBytes(message.Length));
                stream.Write(message);
            }
            catch (Exception) { }
        }

        internal override List<(ulong, byte[])> Poll()
        {
            var messages = new List<(ulong, byte[])>();
            while (m_Inbox.TryDequeue(out var message)) messages.Add(message);
            return messages;
        }

        internal override void DisconnectRemoteClient(ulong clientId)
        {
            TcpClient tcp;
            lock (m_Peers)
                if (m_Peers.Remove(clientId, out tcp)) tcp.Dispose();
        }

        internal override void Shutdown()
        {
            m_Listener?.Stop();
            m_Listener = null;
            lock (m_Peers)
            {
                foreach (var tcp in m_Peers.Values) tcp.Dispose();
                m_Peers.Clear();
            }
            m_Inbox = new ConcurrentQueue<(ulong, byte[])>();
        }

        internal override ulong AddInProcessClient() => (ulong)Interlocked.Increment(ref m_LastClientId);

        internal override void OnEngineDestroy() => Shutdown();
    }
}
