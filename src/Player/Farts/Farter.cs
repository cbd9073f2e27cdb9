/*
 * Releases networked fart objects. Input asks the server through FartServerRpc, which applies a
 * cooldown and then calls Fart. Fart spawns the object, ties it to this player's network id and
 * schedules its destruction after m_FartLifetime.
 */
using Unity.Netcode;
using UnityEngine;
using UnityEngine.InputSystem;

namespace torvavan.headshot.Player.Farts
{
    public class Farter : NetworkBehaviour
    {
        public Fart m_FartPrefab;
        public PlayerControls m_PlayerControls;
        public PlayerLife m_PlayerLife;

        public float m_FartCooldown = 1;
        private float m_CanFartAfter;

        public float m_FartLifetime = 10;

        public void Fart(InputAction.CallbackContext context)
        {
            bool isPerforming = context.ReadValue<float>() > 0;
            if (isPerforming) FartServerRpc();
        }

        [ServerRpc]
        public void FartServerRpc()
        {
            // A fart at time 5.0 with the default 1 s cooldown blocks requests until the time
            // passes 6.0; direct calls to Fart skip this check.
            if (NetworkManager.LocalTime.TimeAsFloat > m_CanFartAfter)
            {
                m_CanFartAfter = NetworkManager.LocalTime.TimeAsFloat + m_FartCooldown;
                Fart();
            }
        }

        public void Fart()
        {
            // Does nothing while controls are blocked or the player is dead.
            if (m_PlayerControls.IsBlocked() || m_PlayerLife.IsDead) return;
            Fart newFart = Instantiate(m_FartPrefab, transform.position, transform.rotation);
            newFart.GetComponent<NetworkObject>().Spawn();

            newFart.Init(NetworkObjectId);
            StartCoroutine(DestroyFartAfter(newFart, m_FartLifetime));
        }

        /// <summary>
        /// Each fart keeps the lifetime in force when it was released.
        /// </summary>
        private System.Collections.IEnumerator DestroyFartAfter(Fart fart, float lifetime)
        {
            // The coroutine runs on this component, so it stops if this object is deactivated or
            // destroyed first.
            yield return new WaitForSeconds(lifetime);
            Destroy(fart.gameObject);
        }
    }
}
