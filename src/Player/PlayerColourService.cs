/*
 * A scene singleton that holds the pool of unassigned player colours. PlayerColour removes colours
 * from m_Colours and adds them back, and instance is set in Start.
 */
using System.Collections.Generic;
using UnityEngine;

namespace torvavan.headshot.Player
{
    public class PlayerColourService : MonoBehaviour
    {
        public static PlayerColourService instance;
        public List<Color> m_Colours = new List<Color>();

        private void Start()
        {
            instance = this;
        }
    }
}
