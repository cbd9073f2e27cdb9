/*
 * Checks connection handling: a host plus one joined client fill a two-player cap, and a further
 * in-process connection is refused. Disconnecting a client, or the whole session through the menu,
 * clears them from the player list. Another test rebuilds the scene in batch mode and checks that
 * start-up becomes a server without a local client.
 */
using System.Linq;
using torvavan.headshot.Example;
using torvavan.headshot.Player;
using Unity.Netcode;
using Unity.Netcode.Transports.UTP;
using UnityEngine;
using Xunit;

namespace torvavan.headshot.Tests
{
    public class NetworkTests : SceneTest
    {
        [Fact]
        public void JoinPastThePlayerCapThenDisconnect()
        {
            Network.instance.m_MaxPlayers = 2;
            var host = Host();
            var joined = Join();

            Assert.Equal(new[] { host, joined }, PlayerData.All);
            Assert.NotEqual(host.m_PlayerName.Value, joined.m_PlayerName.Value);
            Assert.NotEqual(host.transform.position, joined.transform.position);
            // With the cap at 2, the third connection attempt yields null instead of a client.
            Assert.Null(NetworkManager.Singleton.ConnectClientInProcess());
            Assert.Equal(2, PlayerData.All.Count);

            NetworkManager.Singleton.DisconnectClient(joined.OwnerClientId);
            Frames(1);
            Assert.Equal(new[] { host }, PlayerData.All);

            Type("key Escape");
            Frames(1);
            Type("click Disconnect");
            Frames(1);
            // Disconnecting through the menu stops listening and empties the player list; the
            // reopened menu offers Host and no Disconnect button.
            Assert.False(NetworkManager.Singleton.IsListening);
            Assert.Empty(PlayerData.All);
            Type("key Escape");
            Frames(1);
            Assert.NotNull(Find<UnityEngine.UI.Button>("Host"));
            Assert.Null(Find<UnityEngine.UI.Button>("Disconnect"));
        }

        [Fact]
        public void BatchModeStartsADedicatedServerOnPort5407()
        {
            Engine.Reset();
            // Batch mode must be on before Scene.Build runs. It is cleared in finally because the
            // flag is shared with every later test.
            Application.isBatchMode = true;
            try
            {
                Scene.Build();
                Frames(2);
            }
            finally
            {
                Application.isBatchMode = false;
            }

            var manager = NetworkManager.Singleton;
            Assert.True(manager.IsServer);
            Assert.False(manager.IsClient);
            Assert.Equal(5407, ((UnityTransport)manager.NetworkConfig.NetworkTransport).ConnectionData.Port);
            Assert.Empty(PlayerData.All);
            Assert.True(Find<Game.RoundManager>("RoundManager").IsSpawned);
        }
    }
}
