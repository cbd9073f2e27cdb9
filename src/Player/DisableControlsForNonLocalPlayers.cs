/*
 * In Start, disables the PlayerInput on every player object that is not the local player, so only
 * the local player's input drives its own object.
 */
using Unity.Netcode;
using UnityEngine;
using UnityEngine.InputSystem;

namespace torvavan.headshot.Player
{
    public class DisableControlsForNonLocalPlayers : NetworkBehaviour
    {
        private void Start()
        {
            if (!IsLocalPlayer)
            {
                var playerInput = GetComponent<PlayerInput>();
                if (playerInput != null)
                {
                    playerInput.enabled = false;
                }
            }
        }
    }
}
