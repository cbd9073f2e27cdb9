/*
 * Keeps a death effect alive until three completions arrive: particles stopped, audio stopped and
 * the minimum duration elapsed, then destroys its GameObject. Init must be called once to start
 * it, and without audio the count starts one lower.
 */
using UnityEngine;

namespace torvavan.headshot.Player
{
    public class PlayerDeathEffects : MonoBehaviour
    {
        public PlayerDeathParticles m_playerDeathParticles;
        public PlayerDeathAudio m_playerDeathAudio;
        public float m_MinDuration;
        /// <summary>
        /// Counts pending completions; each report lowers it, and the object is destroyed when it
        /// reaches zero.
        /// </summary>
        private ushort m_NumberOfEffectsPlaying = 3;

        public void Init(Color colour, int soundIndex, bool playAudio = true)
        {
            m_playerDeathParticles.SetColour(colour);
            if (playAudio)
            {
                m_playerDeathAudio.PlayClip(soundIndex);
            }
            else 
            {
                // Audio will never report, so its share is removed up front; the other two
                // completions must still arrive.
                m_NumberOfEffectsPlaying--;
            }
            StartCoroutine(WaitForMinDuration());
        }

        private System.Collections.IEnumerator WaitForMinDuration()
        {
            yield return new WaitForSeconds(m_MinDuration);
            OnEffectFinished();
        }

        public int GetDeathSoundIndex()
        {
            if (m_playerDeathAudio != null)
            {
                // Integer Random.Range excludes the upper bound, giving an index into the clips;
                // -1 signals that no audio component is attached.
                return Random.Range(0, m_playerDeathAudio.m_Clips.Length);
            }
            return (-1);
        }

        public void DeathParticlesStopped()
        {
            OnEffectFinished();
        }

        public void DeathAudioStopped()
        {
            OnEffectFinished();
        }

        private void OnEffectFinished()
        {
            m_NumberOfEffectsPlaying--;
            if (m_NumberOfEffectsPlaying == 0)
            {
                Destroy(gameObject);
            }
        }
    }
}
