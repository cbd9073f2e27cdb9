/*
 * Makes an idle player fart, on the server only. At random intervals it checks whether the player
 * has moved at least m_MinMoveDistance from a stored anchor. If not, it forces a fart through
 * Farter and shortens the next interval as idle checks add up. Moving far enough resets both the
 * count and the anchor.
 */
using Unity.Netcode;
using UnityEngine;

namespace torvavan.headshot.Player.Farts
{
    public class FartsIfNotMoving : NetworkBehaviour
    {
        public Farter m_Farter;

        /// <summary>
        /// Interval bounds in seconds, by idle count: at 0 a check comes after 10 to 15 s, at 5
        /// after 5.25 to 8 s, at 10 after 0.5 to 1 s.
        /// </summary>
        public AnimationCurve m_FartMinFrequency = AnimationCurve.Linear(0, 10, 10, 0.5f);
        public AnimationCurve m_FartMaxFrequency = AnimationCurve.Linear(0, 15, 10, 1);

        public float m_MinMoveDistance = 0.5f;
        private Vector3 m_CheckPosition = Vector3.zero;

        private int m_HasNotMovedCount = 0;

        private float m_NextCheckTime;

        public override void OnNetworkSpawn()
        {
            base.OnNetworkSpawn();
            // Only the server schedules checks; clients disable the component.
            if (IsServer) ScheduleNextCheck(transform.position);
            else enabled = false;
        }

        public void Reset()
        {
            m_HasNotMovedCount = 0;
            ScheduleNextCheck(transform.position);
        }

        private void Update()
        {
            if (!IsServer) return;

            if (NetworkManager.ServerTime.TimeAsFloat < m_NextCheckTime) return;

            CheckForMovement();
        }

        private void CheckForMovement()
        {
            if (HasMoved())
            {
                Reset();
                return;
            }

            m_Farter.Fart();
            m_HasNotMovedCount++;
            // Keeps the old anchor, so slow drift still adds up toward the threshold.
            ScheduleNextCheck(m_CheckPosition);
        }

        private bool HasMoved() => (transform.position - m_CheckPosition).magnitude >= m_MinMoveDistance;

        private void ScheduleNextCheck(Vector3 checkPosition)
        {
            float min = m_FartMinFrequency.Evaluate(m_HasNotMovedCount);
            float max = m_FartMaxFrequency.Evaluate(m_HasNotMovedCount);
            // Picks a delay anywhere between the two curve values for the current idle count.
            float time = UnityEngine.Random.Range(min, max);
            m_NextCheckTime = NetworkManager.ServerTime.TimeAsFloat + time;
            m_CheckPosition = checkPosition;
        }
    }
}
