using Unity.Netcode;
using UnityEngine;

namespace torvavan.headshot.Player.Boosting
{
    public class Scrap : NetworkBehaviour
    {
        /// <summary>
        /// Holds every spawned scrap on the local peer, including clients, kept in step with spawn
        /// and despawn.
        /// </summary>
        public static System.Collections.Generic.List<Scrap> All = new();

        public NetworkObject m_OnCollectPrefab;

        private void OnTriggerEnter(Collider other)
        {
            // Pickup is decided on the server only, so two clients cannot both collect it; a
            // collected scrap is disabled until its destroy lands, so it is collected once.
            if (IsServer == false || enabled == false) return;

            if (other.CompareTag(Tags.Player))
            {
                // Searches the collider's own children, so the Booster must sit at or below the
                // tagged collider.
                var booster = other.GetComponentInChildren<Booster>();
                if (booster != null) OnCollected(booster);
            }
        }

        private void OnCollected(Booster booster)
        {
            Instantiate(m_OnCollectPrefab, transform.position, transform.rotation).Spawn();
            booster.Upgrade();
            enabled = false;
            // Destroying the spawned object on the server despawns it everywhere, which runs
            // OnNetworkDespawn and removes it from All.
            Destroy(gameObject);
        }

        public override void OnNetworkSpawn()
        {
            base.OnNetworkSpawn();
            All.Add(this);
        }

        public override void OnNetworkDespawn()
        {
            base.OnNetworkDespawn();
            All.Remove(this);
        }
    }
}
