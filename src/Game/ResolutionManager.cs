/*
 * Keeps the chosen resolution in PlayerPrefs and applies it with Screen.SetResolution. The current
 * full-screen mode is left as it is. When nothing is stored, 1920x1080 is used. The resolution is
 * applied once at Start and again after every SetResolution.
 */
using UnityEngine;

namespace torvavan.headshot.Game
{
    public class ResolutionManager : MonoBehaviour
    {
        public static ResolutionManager instance { get; private set; }

        void Start()
        {
            instance = this;
            RefreshResolutionFromSettings();
        }

        public void SetResolution(int width, int height)
        {
            PlayerPrefs.SetInt(Settings.ResolutionWidth, width);
            PlayerPrefs.SetInt(Settings.ResolutionHeight, height);
            RefreshResolutionFromSettings();
        }

        public void RefreshResolutionFromSettings()
        {
            var width = PlayerPrefs.GetInt(Settings.ResolutionWidth, 1920);
            var height = PlayerPrefs.GetInt(Settings.ResolutionHeight, 1080);
            Screen.SetResolution(width, height, Screen.fullScreenMode);
        }

        /// <summary>
        /// Returns the stored values, not the actual screen. Until something is saved it reports
        /// 1920x1080 whatever the display is.
        /// </summary>
        public Resolution GetResolution()
        {
            return new()
            {
                width = PlayerPrefs.GetInt(Settings.ResolutionWidth, 1920),
                height = PlayerPrefs.GetInt(Settings.ResolutionHeight, 1080),
            };
        }
    }
}
