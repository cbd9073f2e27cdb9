/*
 * Chooses spawn points and approves joining clients. GetNextSpawnPoint picks a random unblocked
 * child spawn point, or any child if all are blocked, and leaves a placeholder there. The approval
 * callback registered in Start refuses clients when the server is full and otherwise places the
 * new player object at such a point.
 */
using System.Linq;
using Unity.Netcode;
using UnityEngine;

namespace torvavan.headshot.Player
{
    public class PlayerSpawner : MonoBehaviour
    {
        public GameObject m_PlayerPlaceholderPrefab;

        public static PlayerSpawner instance;

        public PlayerSpawnPoint GetNextSpawnPoint()
        {
            // The child spawn points are gathered anew on each call, so points added or removed at
            // runtime are included.
            PlayerSpawnPoint[] playerSpawnPoints = GetComponentsInChildren<PlayerSpawnPoint>();

            PlayerSpawnPoint[] availablePlayerSpawnPoints = playerSpawnPoints
                .Where(spawnPoint => spawnPoint.CanSpawnHere())
                .ToArray();

            // In this case the radius check is dropped and one point is drawn at random from all
            // of them.
            if (availablePlayerSpawnPoints.Length == 0)
            {
                // no available spawn points adhere to the set radius
                // so just spawn to a random position ignoring the radius
                availablePlayerSpawnPoints = new PlayerSpawnPoint[]{
                    playerSpawnPoints[Random.Range(0, playerSpawnPoints.Length)]
                };
            }

            PlayerSpawnPoint playerSpawnPoint = availablePlayerSpawnPoints[Random.Range(
                0,
                availablePlayerSpawnPoints.Length
            )];

            // A placeholder is created with plain Instantiate on each pick, including respawns
            // from PlayerLife, and is not network-spawned here.
            Instantiate(
                m_PlayerPlaceholderPrefab,
                playerSpawnPoint.transform.position,
                playerSpawnPoint.transform.rotation
            );

            return playerSpawnPoint;
        }

        void Start()
        {
            // PlayerLife reaches the spawner through this static field.
            instance = this;

            NetworkManager.Singleton.ConnectionApprovalCallback += ConnectionApprovalWithRandomSpawnPos;
        }

        /// <summary>
        /// The network manager may outlive the spawner, so the approval callback is released here.
        /// </summary>
        void OnDestroy()
        {
            NetworkManager networkManager = NetworkManager.Singleton;

            if (networkManager != null)
            {
                networkManager.ConnectionApprovalCallback -= ConnectionApprovalWithRandomSpawnPos;
            }
        }

        void ConnectionApprovalWithRandomSpawnPos(
            NetworkManager.ConnectionApprovalRequest request,
            NetworkManager.ConnectionApprovalResponse response
        ) {

            // On a non-server the response is left untouched.
            if (NetworkManager.Singleton.IsServer)
            {
                // The count includes clients already connected, so with m_MaxPlayers at 4 and four
                // connected, a fifth is refused.
                if (NetworkManager.Singleton.ConnectedClients.Count >= Network.instance.m_MaxPlayers)
                {
                    response.Approved = false;
                    response.Reason = "Server full";
                    response.CreatePlayerObject = false;
                    return;
                }

                response.CreatePlayerObject = true;

                PlayerSpawnPoint playerSpawnPoint = GetNextSpawnPoint();

                // Only the position is passed; the spawn point's rotation is not set on the
                // response.
                response.Position = playerSpawnPoint.transform.position;

                response.Approved = true;
            }

            
        }
    }
}
