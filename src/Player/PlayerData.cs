/*
 * Holds each player's synced kills, deaths, name and colour, all written only by the server. It
 * also keeps a static list of spawned instances on the local peer. On the server, PlayerKilled
 * uses that list to credit a kill and a death. On spawn the server assigns a generated name if
 * none is set, avoiding names already taken.
 */
using System.Collections.Generic;
using System.Linq;
using Unity.Collections;
using Unity.Netcode;
using UnityEngine;

namespace torvavan.headshot.Player
{
    public class PlayerData : NetworkBehaviour
    {
        public NetworkVariable<uint> m_Kills = new(writePerm: NetworkVariableWritePermission.Server);
        public NetworkVariable<uint> m_Deaths = new(writePerm: NetworkVariableWritePermission.Server);

        public NetworkVariable<FixedString128Bytes> m_PlayerName = new(writePerm: NetworkVariableWritePermission.Server);
        public NetworkVariable<Color> m_Colour = new(writePerm: NetworkVariableWritePermission.Server);

        /// <summary>
        /// Filled in OnNetworkSpawn and emptied in OnNetworkDespawn, so it holds only currently
        /// spawned instances.
        /// </summary>
        public static List<PlayerData> All = new();

        public static void PlayerKilled(ulong killedId, ulong killerId)
        {
            if (NetworkManager.Singleton.IsServer)
            {
                // Lookup is by NetworkObjectId, not client id, so callers must pass the players'
                // object ids.
                var data = All.Find(player => player.NetworkObjectId == killedId);
                data.m_Deaths.Value += 1;

                data = All.Find(player => player.NetworkObjectId == killerId);
                data.m_Kills.Value += 1;
            }
        }

        public override void OnNetworkSpawn()
        {
            base.OnNetworkSpawn();
            if (IsServer)
            {
                // Runs before this instance joins All, so its own empty name isn't among the names
                // passed to the generator.
                if(string.IsNullOrEmpty(m_PlayerName.Value.ToString()))
                {
                    m_PlayerName.Value = NameGenerator.GetName(All.Select(player => player.m_PlayerName.Value.ToString()));
                }
            }
            All.Add(this);
        }

        public override void OnNetworkDespawn()
        {
            All.Remove(this);
            base.OnNetworkDespawn();
        }

        public void SetColour(Color colour)
        {
            if (IsServer)
            {
                m_Colour.Value = colour;
            }
        }
    }
}
