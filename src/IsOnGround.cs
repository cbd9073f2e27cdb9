/*
 * Tracks ground contact on the server and rewards timed jumps. Enter and exit messages for
 * floor-tagged collisions and triggers raise and lower a contact count. The first contact stamps a
 * deadline, and dropping to zero contacts just inside the window before that deadline adds a
 * temporary speed modifier to the player. Clients disable the component when it spawns.
 */
using torvavan.headshot.Player;
using Unity.Netcode;
using UnityEngine;

namespace torvavan.headshot
{
    public class IsOnGround : NetworkBehaviour
    {
        public float m_BhopWindow = 0.1f;
        public float m_BhopSlide = 0.1f;
        public float m_BhopBoost = 1.05f;
        public float m_BhopDuration = 10;
        public PlayerModifiers m_PlayerModifiers;
        /// <summary>
        /// Count of floor-tagged colliders currently touched; the player is on the floor while it
        /// is nonzero.
        /// </summary>
        private uint m_FloorContacts;
        private float m_BhopTime = float.NegativeInfinity;
        
        public bool m_IsOnFloor => m_FloorContacts != 0;

        public override void OnNetworkSpawn()
        {
            base.OnNetworkSpawn();
            if (!IsServer)
            {
                enabled = false;
            }
        }

        private void OnCollisionEnter(Collision collision)
        {
            if (collision.gameObject.CompareTag(Tags.Floor))
            {
                AdjustFloorContacts(1);
            }
        }

        private void OnCollisionExit(Collision collision)
        {
            if (collision.gameObject.CompareTag(Tags.Floor))
            {
                AdjustFloorContacts(-1);
            }
        }

        private void OnTriggerEnter(Collider other)
        {
            if (other.CompareTag(Tags.Floor))
            {
                AdjustFloorContacts(1);
            }
        }

        private void OnTriggerExit(Collider other)
        {
            if (other.CompareTag(Tags.Floor))
            {
                AdjustFloorContacts(-1);
            }
        }

        private void AdjustFloorContacts(int count)
        {
            // Contact messages reach a disabled component too, so the client's copy returns here.
            if (!IsServer) return;

            m_FloorContacts = (uint)(m_FloorContacts + count);

            // The count equalling the added amount means it just rose from zero, which is a
            // landing.
            if (count > 0 && m_FloorContacts == count)
            {
                // For example, landing at t=5 with slide 0.1 and window 0.1 sets the deadline to
                // 5.2.
                m_BhopTime = NetworkManager.ServerTime.TimeAsFloat + m_BhopSlide + m_BhopWindow;
            }
            else if (m_FloorContacts == 0)
            {
                var time = NetworkManager.ServerTime.TimeAsFloat;
                var delta = m_BhopTime - time;

                // With a deadline of 5.2 and a window of 0.1, leaving at any t in (5.1, 5.2] adds
                // the boost. Leaving at 5.05 or at 5.3 adds nothing.
                if (delta < m_BhopWindow && delta >= 0)
                {
                    var modifier = new BhopModifier(NetworkManager, m_BhopDuration, m_BhopBoost);
                    m_PlayerModifiers.AddModifier(modifier);
                }
            }
        }

        /// <summary>
        /// A temporary modifier that lasts duration and scales movement by speedMultiplier.
        /// </summary>
        public class BhopModifier : PlayerModifiers.TemporaryModifier
        {
            public BhopModifier(NetworkManager networkManager, float duration, float speedMultiplier) : base(
                networkManager, duration)
            {
                m_MovementModifier = speedMultiplier;
            }
        }
    }
}
