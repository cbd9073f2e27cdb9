/*
 * Plays one death clip at a volume scaled by the global setting and, once playback stops, tells
 * the parent PlayerDeathEffects that the audio part is done.
 */
using torvavan.headshot.Game;
using UnityEngine;

namespace torvavan.headshot.Player
{
    public class PlayerDeathAudio : MonoBehaviour
    {
        public AudioSource m_AudioSource;
        public AudioClip[] m_Clips = System.Array.Empty<AudioClip>();

        /// <summary>
        /// Holds the source's original volume so repeated plays scale from it instead of
        /// compounding.
        /// </summary>
        private float? m_BaseVolume = null;

        public void PlayClip(int clipIndex)
        {
            // Falls back to half volume when no VolumeManager exists.
            var volume = VolumeManager.instance?.GetVolume() ?? 0.5f;
            // Covers a PlayClip that arrives before Awake has recorded the volume.
            m_BaseVolume ??= m_AudioSource.volume;
            // clipIndex must lie inside m_Clips.
            m_AudioSource.clip = m_Clips[clipIndex];
            m_AudioSource.volume = m_BaseVolume.Value * volume;
            m_AudioSource.Play();
            StartCoroutine(NotifyDeathEffectsWhenClipComplete());
        }

        public void Awake()
        {
            m_BaseVolume = m_AudioSource.volume;
        }

        private System.Collections.IEnumerator NotifyDeathEffectsWhenClipComplete()
        {
            // Polls each frame until playback stops at the clip's end, then reports to the parent
            // effects.
            while (m_AudioSource.isPlaying)
            {
                yield return null;
            }
            var deathEffects = GetComponentInParent<PlayerDeathEffects>();
            if (deathEffects != null)
            {
                deathEffects.DeathAudioStopped();
            }
        }
    }
}
