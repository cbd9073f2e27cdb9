/*
 * Acts as a trigger volume that only the server handles. Any collider that has a PlayerLife on
 * itself or a parent gets that player respawned. Other colliders are ignored.
 */
using torvavan.headshot.Player;
using Unity.Netcode;
using UnityEngine;

namespace torvavan.headshot.Game
{
    public class RespawnPlayerOnFall : NetworkBehaviour
    {
        void OnTriggerEnter(Collider other)
        {
            if (IsServer)
            {
                var playerLife = other.GetComponentInParent<PlayerLife>();

                if (playerLife != null)
                {
                    playerLife.RespawnPlayer();
                }
            }
        }
    }
}
