/*
 * Shows stink intensity on the HUD as the opacity of an image while keeping its color. The
 * instance registers in Start, so it is null until then.
 */
using UnityEngine;
using UnityEngine.UI;

namespace torvavan.headshot.Player.Farts
{
    public class FartJuiceIndicator : MonoBehaviour
    {
        public static FartJuiceIndicator instance;

        public Image m_Image;

        private void Start()
        {
            instance = this;
        }

        public void SetJuiceIntensity(float intensity) =>
            m_Image.color = new(m_Image.color.r, m_Image.color.g, m_Image.color.b, intensity);
    }
}
