/*
 * Spreads alertness work over frames on the server. Every fourth frame it recalculates one
 * player's alertness, cycling through PlayerData.All, so with N players each one is refreshed once
 * every 4N frames.
 */
using Unity.Netcode;

namespace torvavan.headshot.Player.Alertness
{
    public class AlertnessManager : NetworkBehaviour
    {
        /// <summary>
        /// Starts at -1 so the first call picks index 0.
        /// </summary>
        private int m_AlertnessUpdateIndex = -1;
        private const uint UpdateFrequency = 4;
        private uint m_FramesLeftToSkip = UpdateFrequency;

        private void Update()
        {
            if (!IsServer) return;
            m_FramesLeftToSkip--;
            if (m_FramesLeftToSkip > 0) return;
            m_FramesLeftToSkip = UpdateFrequency;

            var player = ((PlayerData.All?.Count ?? 0) > 0) ? GetNextPlayerToUpdate() : null;
            if (player == null) return;

            player.GetComponentInChildren<Alertness>()?.RecalculateAlertness();
        }

        private PlayerData GetNextPlayerToUpdate()
        {
            m_AlertnessUpdateIndex++;
            // Wraps to 0 at the end, and also when the list has shrunk since the last call.
            if (m_AlertnessUpdateIndex >= PlayerData.All.Count) m_AlertnessUpdateIndex = 0;
            return PlayerData.All[m_AlertnessUpdateIndex];
        }
    }
}
