/*
 * Shows a winner panel: Show puts the winner's name and colour on the text and swatch, then turns
 * the object on; Hide turns it off, and m_Showing reports that state.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace torvavan.headshot.Game
{
    public class WinDialog : MonoBehaviour
    {
        public TextMeshProUGUI m_WinnerName;

        public Image m_Swatch;

        /// <summary>
        /// Reads activeSelf, so this stays true even when an inactive parent keeps the panel from
        /// being seen.
        /// </summary>
        public bool m_Showing { get { return gameObject.activeSelf; } }

        public void Show(string winnerName, Color winnerColour)
        {
            m_WinnerName.text = winnerName;
            m_WinnerName.color = winnerColour;
            m_Swatch.color = winnerColour;

            gameObject.SetActive(true);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }
    }
}
