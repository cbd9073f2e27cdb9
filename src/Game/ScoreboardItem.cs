using TMPro;
using UnityEngine;

namespace torvavan.headshot.Game
{
    /// <summary>
    /// One scoreboard row: the player's name, kills and deaths, in the player's colour.
    /// </summary>
    public class ScoreboardItem : MonoBehaviour
    {
        public TextMeshProUGUI m_Name;
        public TextMeshProUGUI m_Kills;
        public TextMeshProUGUI m_Deaths;

        public void Configure(string name, uint kills, uint deaths, Color colour)
        {
            m_Name.text = name;
            m_Kills.text = $"{kills}";
            m_Deaths.text = $"{deaths}";
            m_Name.color = m_Kills.color = m_Deaths.color = colour;
        }
    }
}
