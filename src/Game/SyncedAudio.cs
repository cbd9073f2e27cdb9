/*
 * Keeps a looping sound at the same playback position on every peer. The server stores the server
 * time at spawn in a network variable and then tells clients to resync. A client that spawns later
 * seeks using that same start time.
 */
using Unity.Netcode;
using UnityEngine;

namespace torvavan.headshot.Game
{
    public class SyncedAudio : NetworkBehaviour
    {
        public AudioSource m_AudioSource;

        /// <summary>
        /// Defaults to -1 until the server writes the spawn time.
        /// </summary>
        private NetworkVariable<float> m_StartTime = new(-1);

        public override void OnNetworkSpawn()
        {
            base.OnNetworkSpawn();

            if (IsServer)
            {
                m_StartTime.Value = NetworkManager.Singleton.ServerTime.TimeAsFloat;
                UpdatePlaybackTimeClientRpc();
            }
            else if (IsClient)
            {
                UpdatePlaybackTime();
            }
        }

        [ClientRpc]
        void UpdatePlaybackTimeClientRpc()
        {
            UpdatePlaybackTime();
        }

        void UpdatePlaybackTime()
        {
            var currentTime = NetworkManager.Singleton.ServerTime.TimeAsFloat - m_StartTime.Value;
            // Wraps the elapsed time into the clip's length. For example, a start at 100 s, a
            // current time of 130 s and a 20 s clip give 30 % 20 = 10 s.
            m_AudioSource.time = currentTime % m_AudioSource.clip.length;
        }
    }
}
