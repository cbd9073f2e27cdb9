/*
 * Shows the overlay and vignette that match the current alertness each frame. Update reads the
 * networked value from Alertness.instance, picks a level from m_Levels, and activates that level's
 * visual first. It then tints the vignette, which reads m_LastVisual and so depends on that order.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;
using System.Collections.Generic;
using System;

namespace torvavan.headshot.Player.Alertness
{
    public class AlertVisual : MonoBehaviour
    {
        [Serializable]
        public class AlertLevel
        {
            public float m_MinAlertLevel;
            public GameObject m_Visual;
            /// <summary>
            /// The upper bound is exclusive: a level covers values from m_MinAlertLevel up to, but
            /// not including, this one.
            /// </summary>
            public float m_MaxExAlertLevel = 1f;
            public float m_VignetteIntensity = 0.25f, m_VignetteSmoothness = 0.4f;
        }

        public List<AlertLevel> m_Levels = new();

        GameObject m_LastVisual;
        public Volume m_Volume;

        void Update()
        {
            var alert = Alertness.instance;
            var alertness = alert != null ? alert.m_Alertness.Value as float? : null;
            var alertLevel = GetAlertLevel(alertness);
            UpdateAlertVisual(alertLevel);
            UpdateVignette(alertLevel);
        }

        void UpdateAlertVisual(AlertLevel alertLevel)
        {
            if (alertLevel == null)
            {
                m_LastVisual?.SetActive(false);
                m_LastVisual = null;
            }
            else if (!alertLevel.m_Visual.activeSelf)
            {
                // Switches only when the chosen visual is not already active, hiding the previous
                // level's visual first.
                m_LastVisual?.SetActive(false);
                alertLevel.m_Visual.SetActive(true);
                m_LastVisual = alertLevel.m_Visual;
            }
        }

        void UpdateVignette(AlertLevel alertLevel)
        {
            if (alertLevel == null)
            {
                ResetVignette();
                return;
            }

            if (m_Volume.sharedProfile.TryGet(out Vignette vignette))
            {
                var image = m_LastVisual.GetComponentInChildren<Image>(true);
                // Tints the vignette 5% of the way from black toward the overlay image colour; a
                // pure red image gives RGB (0.05, 0, 0).
                vignette.color.Override(image ? Color.Lerp(Color.black, image.color, 0.05f) : Color.black);
                vignette.intensity.Override(alertLevel.m_VignetteIntensity);
                vignette.smoothness.Override(alertLevel.m_VignetteSmoothness);
            }
        }

        void OnDestroy()
        {
            // The vignette is changed on the shared profile asset, so it is put back to the
            // defaults when this object goes away.
            ResetVignette();
        }

        void ResetVignette()
        {
            if (m_Volume.sharedProfile.TryGet(out Vignette vignette))
            {
                vignette.color.Override(Color.black);
                vignette.intensity.Override(0.25f);
                vignette.smoothness.Override(0.4f);
            }
        }

        /// <summary>
        /// Find returns the first matching level, so overlapping ranges favour earlier entries;
        /// with default bounds, an alertness of exactly 1 matches no level and clears the visuals.
        /// </summary>
        AlertLevel GetAlertLevel(float? alertness)
            => alertness != null
            ? m_Levels.Find(level => alertness >= level.m_MinAlertLevel && alertness < level.m_MaxExAlertLevel) : null;
    }
}
