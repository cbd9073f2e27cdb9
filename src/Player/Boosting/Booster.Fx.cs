using Unity.Netcode;

namespace torvavan.headshot.Player.Boosting
{
    public partial class Booster
    {
        /// <summary>
        /// Pushes a new state to every stage's effects at once, without waiting for m_State to
        /// sync; the boost particles run only while boosting.
        /// </summary>
        [ClientRpc]
        private void RefreshBoosterStateClientRpc(BoostState state)
        {
            foreach (var stage in m_Stages)
            {
                stage.SetState(state);
            }

            foreach (var fx in GetComponentsInChildren<BoostFx>(true))
            {
                if (state == BoostState.Boosting) fx.StartBoost();
                else fx.EndBoost();
            }
        }
    }
}
