/*
 * Gives the global volume as this component's scale multiplied by the stored volume preference.
 * With the defaults, 1 × 0.5 = 0.5. Other scripts reach it through the static instance once its
 * Start has run.
 */
using UnityEngine;

namespace torvavan.headshot.Game
{
    public class VolumeManager : MonoBehaviour
    {
        public static VolumeManager instance { get; private set; }
        public float m_Volume = 1;

        void Start()
        {
            instance = this;
        }

        public float GetVolume()
        {
            return m_Volume * PlayerPrefs.GetFloat(Settings.Volume, 0.5f);
        }
    }
}
