/*
 * Shows a smoothed frames-per-second figure every frame, coloured from red toward green between
 * the bad and good thresholds.
 */
using TMPro;
using UnityEngine;

namespace torvavan.headshot.Stats
{
    public class FpsMeter : MonoBehaviour
    {
        public TextMeshProUGUI m_Display;
        public float m_GoodFps = 60;
        public float m_BadFps = 30;
        
        /// <summary>
        /// Keeps at most 149 samples and feeds them in in batches of 20.
        /// </summary>
        private SmoothedValue m_Smoothed = new SmoothedValue(150, 20);
        private void Update()
        {
            m_Smoothed.Add(1f / Time.deltaTime);
            m_Display.text = $"{(int)m_Smoothed.m_Value}";
            m_Display.color = GetFpsColour(m_Smoothed.m_Value);
        }

        private Color GetFpsColour(float value)
        {
            // For example, 45 fps with thresholds 30 and 60 gives k=0.5, which becomes the colour
            // (0.75, 0.75, 0.15).
            var k = (value - m_BadFps) / (m_GoodFps - m_BadFps);
            return 1.5f * new Color(1 - k, k, 0.1f);
        }
    }
}
