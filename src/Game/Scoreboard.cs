/*
 * Shows and hides the scoreboard canvas, and keeps a static instance set to the most recently
 * enabled scoreboard.
 */
using UnityEngine;

namespace torvavan.headshot.Game
{
    public class Scoreboard : MonoBehaviour
    {
        public Canvas m_Canvas;

        public static Scoreboard instance { get; private set; }

        private void OnEnable()
        {
            instance = this;
        }

        private void OnDisable()
        {
            // Clears the instance only if it still points here, so disabling an older scoreboard
            // does not clear a newer one.
            if (instance == this)
            {
                instance = null;
            }
        }

        public void Show()
        {
            m_Canvas.gameObject.SetActive(true);
        }

        public void Hide()
        {
            m_Canvas.gameObject.SetActive(false);
        }
    }
}
