/*
 * Measures on the server how close other living players are to this one and stores a smoothed
 * value in a networked float that the local client reads. AlertnessManager calls
 * RecalculateAlertness. Only the local player's copy registers as the static instance that
 * AlertAudio reads.
 */
using System.Linq;
using Unity.Netcode;
using UnityEngine;

namespace torvavan.headshot.Player.Alertness
{
    public class Alertness : NetworkBehaviour
    {
        public static Alertness instance;

        public AnimationCurve m_AlertnessCurve = AnimationCurve.Linear(0, 1, 10, 0);

        public PlayerLife m_PlayerLife;

        public NetworkVariable<float> m_Alertness = new(0);

        public override void OnNetworkSpawn()
        {
            base.OnNetworkSpawn();
            // Other copies are disabled, which stops Unity callbacks but not direct calls to
            // RecalculateAlertness.
            if (IsLocalPlayer) instance = this;
            else enabled = false;
        }

        public override void OnNetworkDespawn()
        {
            base.OnNetworkDespawn();
            if (IsLocalPlayer) instance = null;
        }

        public void RecalculateAlertness()
        {
            if (m_PlayerLife.IsDead)
            {
                // A dead player's value moves 10% of the way to 0 per call.
                m_Alertness.Value = Mathf.Lerp(m_Alertness.Value, 0, 0.1f);
                return;
            }

            // The curve's last key sets the search radius; with the default curve (1 at distance
            // 0, 0 at 10), players up to 10 units away count.
            float radius = m_AlertnessCurve.keys.Last().time;

            var colliders = Physics.OverlapSphere(transform.position, radius);
            float alertness = 0;

            foreach (var collider in colliders)
            {
                if (collider.CompareTag(Tags.Player) == false) continue;

                var player = collider.GetComponentInParent<PlayerLife>();
                if (player != null && player.NetworkObjectId != NetworkObjectId && !player.IsDead)
                {
                    float distance = (collider.transform.position - transform.position).magnitude;
                    // Keeps the highest curve value found; with the default curve, a player 4
                    // units away gives 0.6.
                    alertness = Mathf.Max(alertness, m_AlertnessCurve.Evaluate(distance));
                }
            }

            // Moves 20% toward the target per call, so from 0 with a target of 0.6 the value
            // becomes 0.12.
            m_Alertness.Value = Mathf.Lerp(m_Alertness.Value, alertness, 0.2f);
        }
    }
}
