/*
 * Wraps a particle system so callers can start and stop the boost effect and ask whether it is
 * playing.
 */
using UnityEngine;

namespace torvavan.headshot.Player.Boosting
{
    public class BoostFx : MonoBehaviour
    {
        public ParticleSystem m_Particles;

        public bool m_Boosting => m_Particles.isPlaying;

        public void StartBoost() => m_Particles.Play();
        public void EndBoost() => m_Particles.Stop();
    }
}
