/*
 * Tints a death particle burst and, when Unity reports the system stopped, notifies the parent
 * PlayerDeathEffects.
 */
using UnityEngine;

namespace torvavan.headshot.Player
{
    public class PlayerDeathParticles : MonoBehaviour
    {
        public ParticleSystem m_Particles;

        public void SetColour(Color colour)
        {
            var main = m_Particles.main;
            main.startColor = colour;
        }

        /// <summary>
        /// Unity sends this message only when the system's Stop Action is set to Callback.
        /// </summary>
        public void OnParticleSystemStopped()
        {
            var deathEffects = GetComponentInParent<PlayerDeathEffects>();
            if (deathEffects != null)
            {
                deathEffects.DeathParticlesStopped();
            }
        }
    }
}
