/*
 * Displays one console log line, setting its text and a colour that falls back to white; echoes
 * are faint white and errors translucent red.
 */
using TMPro;
using UnityEngine;

namespace torvavan.headshot.Game
{
    public class DevConsoleOutputLog : MonoBehaviour
    {
        public static Color EchoColour { get; internal set; } = new Color(1, 1, 1, 0.3f);
        public static Color ErrorColour { get; internal set; } = new Color(0.8f, 0.1f, 0.1f, 0.7f);
        public TextMeshProUGUI m_Text;

        public void Init(string text, Color? colour = null)
        {
            m_Text.text = text;
            m_Text.color = colour != null ? colour.Value : Color.white;
        }
    }
}
