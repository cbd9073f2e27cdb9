/*
 * Silences a player's alert audio while the local player is inside this trigger, and restores the
 * saved volume on exit. Only a collider that carries PlayerLife itself and belongs to the local
 * player counts. Colliders whose PlayerLife is on a parent are ignored.
 */
using torvavan.headshot.Player;
using torvavan.headshot.Player.Alertness;
using UnityEngine;

namespace torvavan.headshot.Game
{
    public class StopAlertnessAudioWhileInTrigger : MonoBehaviour
    {
        public AlertAudio m_AlertAudio;

        /// <summary>
        /// Starts at 1, so an exit with no earlier enter sets the volume to 1.
        /// </summary>
        private float m_OriginalAlertAudioVolume = 1f;

        void OnTriggerEnter(Collider other)
        {
            TrySetAlertnessAudioEnabled(other, false);
        }

        void OnTriggerExit(Collider other)
        {
            TrySetAlertnessAudioEnabled(other, true);
        }

        void TrySetAlertnessAudioEnabled(Collider other, bool enabled)
        {
            var player = other.GetComponent<PlayerLife>();

            if (player != null && player.IsLocalPlayer)
            {
                if (!enabled)
                {
                    // Saved on every enter, so a second enter without an exit in between saves the
                    // muted 0 as the volume to restore.
                    m_OriginalAlertAudioVolume = m_AlertAudio.m_Volume;
                    m_AlertAudio.m_Volume = 0f;
                }
                else
                {
                    m_AlertAudio.m_Volume = m_OriginalAlertAudioVolume;
                }
            }
        }
    }
}
