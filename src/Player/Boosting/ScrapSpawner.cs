/*
 * Spawns a networked scrap pickup at a fixed point on the server every m_SpawnPeriod seconds and
 * plays a spawn sound on every client.
 */
using Unity.Netcode;
using UnityEngine;

namespace torvavan.headshot.Player.Boosting
{
    public class ScrapSpawner : NetworkBehaviour
    {
        public Scrap m_ScrapPrefab;
        public float m_SpawnPeriod = 60;

        public Transform m_SpawnPoint;

        public AudioSource m_SpawnAudio;

        /// <summary>
        /// Starts at 0, so the first scrap appears on the first server frame after the network is
        /// listening.
        /// </summary>
        private float m_TimeUntilNextSpawn;

        public override void OnNetworkSpawn()
        {
            base.OnNetworkSpawn();
            // Clients disable the component; only the server counts down.
            if (!IsServer) enabled = false;
        }

        private void Update()
        {
            if (!IsServer || !NetworkManager.IsListening) return;
            m_TimeUntilNextSpawn -= Time.deltaTime;
            if (m_TimeUntilNextSpawn <= 0)
            {
                // Resets to the full period and drops any overshoot, so at most one scrap spawns
                // per frame.
                m_TimeUntilNextSpawn = m_SpawnPeriod;
                SpawnScrap();
            }
        }

        private void SpawnScrap()
        {
            Instantiate(m_ScrapPrefab, m_SpawnPoint.position, m_SpawnPoint.rotation)
                .GetComponent<NetworkObject>().Spawn();
            PlayScrapSpawnSoundClientRpc();
        }

        [ClientRpc]
        private void PlayScrapSpawnSoundClientRpc()
        {
            // Rewinds so the sound restarts from the beginning even if it is still playing.
            m_SpawnAudio.time = 0;
            m_SpawnAudio.Play();
        }
    }
}
