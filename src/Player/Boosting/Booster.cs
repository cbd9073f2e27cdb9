/*
 * Runs a server-controlled boost whose charge runs from 0 to 1, draining while boosting and
 * refilling over time. The owner's input reaches the server through BoostServerRpc. The server
 * changes state via UpdateState and burns and recharges the charge in Update. It takes rates from
 * the stage at m_StageIndex, which Upgrade and Downgrade change and push to clients so only that
 * stage's object is active. The local player's copy feeds the charge to BoostMeter.
 */
using Unity.Netcode;
using UnityEngine;
using UnityEngine.InputSystem;

namespace torvavan.headshot.Player.Boosting
{
    public partial class Booster : NetworkBehaviour
    {
        public BoostStage[] m_Stages = new BoostStage[0];

        private NetworkVariable<float> m_BoostCharge = new(1);
        private NetworkVariable<bool> m_Recharging = new(false);
        private NetworkVariable<BoostState> m_State = new(BoostState.Inactive);
        private NetworkVariable<int> m_StageIndex = new(0);

        /// <summary>
        /// False while recharging after being drained, even if the button is held.
        /// </summary>
        public bool m_IsBoosting =>
            !m_Recharging.Value &&
            m_State.Value == BoostState.Boosting &&
            (m_BoostCharge.Value >= 0);

        public bool m_Active => m_State.Value != BoostState.Inactive;

        public BoostStage m_ActiveStage
        {
            get
            {
                // Null when the index falls outside the stage array.
                if (m_StageIndex.Value < 0 || m_Stages.Length <= m_StageIndex.Value) return null;
                return m_Stages[m_StageIndex.Value];
            }
        }

        /// <summary>
        /// Both go through UpdateState, so they change nothing unless called on the server.
        /// </summary>
        public void Activate() => UpdateState(BoostState.Idle);

        public void Deactivate() => UpdateState(BoostState.Inactive);

        public void Boost(InputAction.CallbackContext context)
        {
            // A press reads above 0 and a release reads 0, so each callback sends the new held
            // state to the server.
            bool isBoosting = context.ReadValue<float>() > 0;
            BoostServerRpc(isBoosting);
        }

        public void Upgrade()
        {
            if (!IsServer) return;

            // Steps up one stage and stops at the last; with three stages, index 2 stays 2.
            m_StageIndex.Value = Mathf.Min(m_StageIndex.Value + 1, m_Stages.Length - 1);
            UpdateBoosterStageClientRpc(m_StageIndex.Value);
        }

        /// <summary>
        /// Returns to Inactive but keeps the stage index and the charge.
        /// </summary>
        public void Reset()
        {
            if (!IsServer) return;
            UpdateState(BoostState.Inactive);
        }

        public void Downgrade(bool full = false)
        {
            if (!IsServer) return;
            // A full downgrade drops to the first stage; otherwise it goes one step down, never
            // below 0.
            if (full) m_StageIndex.Value = 0;
            else m_StageIndex.Value = Mathf.Max(m_StageIndex.Value - 1, 0);
            UpdateBoosterStageClientRpc(m_StageIndex.Value);
        }

        public override void OnNetworkSpawn()
        {
            base.OnNetworkSpawn();
            // Clients apply the synced index on spawn, since the stage ClientRpc reaches only
            // clients connected when it was sent.
            if (IsClient) UpdateBoosterStage(m_StageIndex.Value);
        }

        [ClientRpc]
        private void UpdateBoosterStageClientRpc(int activeStage)
        {
            UpdateBoosterStage(activeStage);
        }

        private void UpdateBoosterStage(int activeStage)
        {
            for (int i = 0; i < m_Stages.Length; i++)
            {
                bool active = i == activeStage;
                var stage = m_Stages[i];
                stage.gameObject.SetActive(active);
                stage.SetState(m_State.Value);
            }
        }

        [ServerRpc]
        private void BoostServerRpc(bool isBoosting)
        {
            // Input is ignored while inactive. Pressing boost clears the recharging flag, so a
            // drained booster boosts again on the next press with whatever has refilled, such as
            // 0.2 after 2 s at the default 0.1 per second.
            if (m_Active)
            {
                if (isBoosting)
                {
                    UpdateState(BoostState.Boosting);
                    m_Recharging.Value = false;
                }
                else
                {
                    UpdateState(BoostState.Idle);
                }
            }
        }

        private void Update()
        {
            if (IsLocalPlayer && BoostMeter.instance?.m_IsShowing == true)
            {
                BoostMeter.instance.SetBoostLevel(m_BoostCharge.Value);
            }

            if (!IsServer) return;

            // Drains by the stage's burn rate. At 0 the server clamps the charge, returns to Idle
            // and sets recharging, which keeps m_IsBoosting false until the next press.
            if (m_Active && m_IsBoosting)
            {
                m_BoostCharge.Value -= m_ActiveStage.m_BurnRate * Time.deltaTime;
                if (m_BoostCharge.Value <= 0)
                {
                    m_BoostCharge.Value = 0;
                    UpdateState(BoostState.Idle);
                    m_Recharging.Value = true;
                }
            }

            // Refills every frame while below 1, even during a boost, so the net drain is burn
            // minus charge: 1 - 0.1 = 0.9 per second, and a full charge lasts about 1.1 s.
            if (m_BoostCharge.Value < 1)
            {
                m_BoostCharge.Value = Mathf.Min(1, m_BoostCharge.Value + (m_ActiveStage.m_ChargeRate * Time.deltaTime));
            }
        }

        /// <summary>
        /// Only the server writes the state, then sends it to clients through
        /// RefreshBoosterStateClientRpc.
        /// </summary>
        private void UpdateState(BoostState state)
        {
            if (!IsServer) return;
            m_State.Value = state;
            RefreshBoosterStateClientRpc(state);
        }
    }
}
