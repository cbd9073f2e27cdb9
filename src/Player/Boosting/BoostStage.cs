/*
 * Holds the tuning of one booster stage, which Booster reads for its burn and charge rates. It
 * also switches the stage's idle and boosting effect objects to match a BoostState.
 */
using UnityEngine;

namespace torvavan.headshot.Player.Boosting
{
    public class BoostStage : MonoBehaviour
    {
        public BoostState m_State { get; private set; }

        public float m_BurnRate = 1;
        public float m_ChargeRate = 0.1f;
        public float m_BoostSpeedMultiplier = 1.2f;

        public GameObject m_IdleFx;
        public GameObject m_BoostingFx;

        public void SetState(BoostState state)
        {
            bool isIdling = false;
            bool isBoosting = false;

            // Idle shows only the idle effect and Boosting shows both; any other state, such as
            // Inactive, hides both.
            switch (state)
            {
                case BoostState.Idle:
                    isIdling = true;
                    break;

                case BoostState.Boosting:
                    isIdling = true;
                    isBoosting = true;
                    break;
            }

            // SetActive is called only when the value actually changes.
            if (isIdling != m_IdleFx.activeSelf) m_IdleFx.SetActive(isIdling);
            if (isBoosting != m_BoostingFx.activeSelf) m_BoostingFx.SetActive(isBoosting);
        }
    }
}
