/*
 * Holds a networked stink intensity set by the server, and on the local player's copy shows it
 * each frame as the opacity of the HUD indicator.
 */
using Unity.Netcode;

namespace torvavan.headshot.Player.Farts
{
    public class Sniffer : NetworkBehaviour
    {
        private NetworkVariable<float> m_StinkIntensity = new(0);

        private void Update()
        {
            if (IsLocalPlayer) FartJuiceIndicator.instance?.SetJuiceIntensity(m_StinkIntensity.Value);
        }

        /// <summary>
        /// A NetworkVariable with default permissions, so only the server may set it.
        /// </summary>
        public void SetIntensity(float intensity) => m_StinkIntensity.Value = intensity;
        public void Reset() => SetIntensity(0);
    }
}
