/*
 * Redraws the scoreboard m_RefreshRate times a second. Players are sorted by kills, highest first,
 * with fewer deaths first on a tie. UI rows are reused by position, new rows are created when
 * there are more players than rows, and leftover rows are destroyed.
 */
using torvavan.headshot.Player;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace torvavan.headshot.Game
{
    public class ScoreboardRenderer : MonoBehaviour
    {
        public uint m_RefreshRate = 2;
        public RectTransform m_ScoresContainer;
        public ScoreboardItem m_ItemPrefab;

        /// <summary>
        /// Counts down the time left until the next refresh. It starts at 0, so the first Update
        /// refreshes straight away.
        /// </summary>
        private float time = 0;
        private List<ScoreboardItem> m_Items = new();

        void Update()
        {
            time -= Time.deltaTime;

            if (time > 0)
            {
                return;
            }

            // With a rate of 2 this sets 0.5 seconds until the next redraw.
            time = 1f / m_RefreshRate;

            var sortedPlayers = PlayerData.All
                .OrderByDescending(player => player.m_Kills.Value)
                .ThenBy(player => player.m_Deaths.Value);
            var index = 0;

            foreach (var player in sortedPlayers)
            {
                ScoreboardItem item;

                if (m_Items.Count <= index)
                {
                    item = Instantiate(m_ItemPrefab, m_ScoresContainer);
                    m_Items.Add(item);
                }
                else
                {
                    item = m_Items[index];
                }

                item.Configure(player.m_PlayerName.Value.ToString(), player.m_Kills.Value, player.m_Deaths.Value, player.m_Colour.Value);
                index++;
            }

            var totalPlayers = index;

            while (index < m_Items.Count)
            {
                Destroy(m_Items[index].gameObject);
                index++;
            }

            // With 5 rows and 3 players, the loop above destroys rows 3 and 4, and this removes
            // those 2 entries from the list.
            m_Items.RemoveRange(totalPlayers, m_Items.Count - totalPlayers);
        }
    }
}
