/*
 * Plays a group of music layers in sync and fades each one with the local player's alertness.
 * Start schedules every source to begin on the next whole segment of the tempo. Update then reads
 * the networked alertness each frame and passes it to UpdateAudioSources, which scales each
 * layer's curve output by the master volume.
 */
using UnityEngine;

namespace torvavan.headshot.Player.Alertness
{
    public class AlertAudio : MonoBehaviour
    {
        [System.Serializable]
        public class AlertAudioSource
        {
            public AudioSource m_Source;
            /// <summary>
            /// Maps alertness to this layer's volume before the master scale; the default curve
            /// returns 0 everywhere, so the layer stays silent until the curve is edited.
            /// </summary>
            public AnimationCurve m_AlertnessVolumeCurve = AnimationCurve.Linear(0, 0, 5, 0);
        }

        public AlertAudioSource[] m_AudioSources;

        public float m_Volume = 1;

        public float m_BeatsPerMinute = 93;
        public int m_BeatsPerSegment = 4;

        private void Start()
        {
            double dspTime = AudioSettings.dspTime;

            // One segment in seconds: at 93 BPM and 4 beats, 60 / 93 * 4 ≈ 2.58 s.
            float segmentLength = (60f / m_BeatsPerMinute) * m_BeatsPerSegment;
            double segmentProgress = (AudioSettings.dspTime % segmentLength);
            // Waits for the next multiple of the segment length on the DSP clock; at dspTime 10.0
            // the progress is 2.26, so playback starts at 10.32.
            double startTime = dspTime + (segmentLength - segmentProgress);

            foreach (var aaSource in m_AudioSources)
            {
                aaSource.m_Source.PlayScheduled(startTime);
            }

            // Sets the volumes before playback begins, so the layers start at their zero-alertness
            // level.
            UpdateAudioSources(0);
        }

        private void Update()
        {
            var alertness = Alertness.instance;
            // Falls back to 0 while no local Alertness is registered.
            float alert = alertness == null ? 0 : alertness.m_Alertness.Value;
            UpdateAudioSources(alert);
        }

        private void UpdateAudioSources(float alertness)
        {
            float masterVolume = m_Volume * (Game.VolumeManager.instance?.GetVolume() ?? 0.5f);
            foreach (var aaSource in m_AudioSources)
            {
                float volume = aaSource.m_AlertnessVolumeCurve.Evaluate(alertness);
                aaSource.m_Source.volume = volume * masterVolume;
            }
        }
    }
}
