using UnityEngine;

namespace torvavan.headshot.Game
{
    /// <summary>
    /// Scene-wide multipliers on the players' speed, head speed, gravity and jump, read by the
    /// controls on the server and changed from the dev console.
    /// </summary>
    public class GameConfigManager : MonoBehaviour
    {
        public static GameConfigManager instance { get; private set; }

        public float m_PlayerSpeedMultiplier = 1;
        public float m_HeadSpeedMultiplier = 1;
        public float m_GravityMultiplier = 1;
        public float m_JumpMultiplier = 1;

        void Awake()
        {
            instance = this;
        }
    }
}
