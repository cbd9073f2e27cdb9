/*
 * Sets an AudioSource's volume to its own factor multiplied by the global volume. After
 * m_SetupDelay seconds it applies the volume and subscribes to menu updates so later changes are
 * picked up. The unsubscribe action is kept and called in OnDestroy.
 */
using System;
using System.Collections;
using UnityEngine;

namespace torvavan.headshot.Game
{
    public class SetPlaybackVolume : MonoBehaviour
    {
        public float m_Volume;
        public float m_SetupDelay = 1;
        public AudioSource m_AudioSource;

        private Action m_Cleanup;

        void Start()
        {
            StartCoroutine(SetupAfterDelay());
        }

        void OnDestroy()
        {
            // If the object is destroyed before the delay ends, nothing has been subscribed,
            // m_Cleanup is null and nothing is called.
            m_Cleanup?.Invoke();
            m_Cleanup = null;
        }

        private IEnumerator SetupAfterDelay()
        {
            yield return new WaitForSeconds(m_SetupDelay);

            // At this point both MenuManager.instance and VolumeManager.instance must already have
            // been set by their Start methods.
            UpdateVolume();
            m_Cleanup += MenuManager.instance.OnUpdate(UpdateVolume);
        }

        void UpdateVolume()
        {
            m_AudioSource.volume = m_Volume * VolumeManager.instance.GetVolume();
        }
    }
}
