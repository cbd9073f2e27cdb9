/*
 * Ends a round on the server when a killer's kill count reaches m_KillsToWin. The winner's colour,
 * name and id are copied into network variables, and a coroutine restarts the round after
 * m_RoundEndDuration seconds. A restart clears kills and deaths, destroys every Scrap and respawns
 * players one by one. Clients do not react to events; each frame they compare m_IsRoundEnd with
 * their local win dialog and camera focus and correct them.
 */
using torvavan.headshot.Player;
using torvavan.headshot.Player.Boosting;
using System.Collections;
using Unity.Collections;
using Unity.Netcode;
using UnityEngine;

namespace torvavan.headshot.Game
{
    public class RoundManager : NetworkBehaviour
    {
        public static RoundManager instance;
        /// <summary>
        /// Compared with &gt;=, so with 15 the kill that brings a player to 15 ends the round.
        /// </summary>
        public uint m_KillsToWin = 15;
        /// <summary>
        /// Given in seconds and passed to WaitForSeconds.
        /// </summary>
        public uint m_RoundEndDuration = 10;

        public NetworkVariable<bool> m_IsRoundEnd = new();
        public NetworkVariable<Color> m_WinnerColour = new();
        public NetworkVariable<FixedString128Bytes> m_WinnerName = new();
        public NetworkVariable<ulong> m_WinnerId = new();
        public WinDialog m_WinDialog;
        public CameraFocus m_CameraFocusPrefab;

        /// <summary>
        /// Is non-null only while this client's camera is focused on the winner.
        /// </summary>
        private CameraFocus m_CameraFocusInstance;

        public void PlayerKilled(NetworkObject killed, NetworkObject killer)
        {
            if (IsServer)
            {
                // The killer's count is read after this call, so the threshold check sees whatever
                // PlayerKilled has just recorded.
                PlayerData.PlayerKilled(killed.NetworkObjectId, killer.NetworkObjectId);

                var playerData = killer.GetComponentInChildren<PlayerData>();

                // A kill landed while the round end is already running does not start it again.
                if (playerData.m_Kills.Value >= m_KillsToWin && !m_IsRoundEnd.Value)
                {
                    OnRoundEnd(playerData);
                }
            }
        }

        void Awake()
        {
            instance = this;
        }

        void Update()
        {
            // Polling the state, instead of reacting once when it changes, means a client that
            // joins during a round end still gets the dialog and the camera focus.
            if (IsClient)
            {
                if (m_IsRoundEnd.Value)
                {
                    EnsureWinDialogIsShowing();
                    EnsureCameraIsFocusedOnWinner();
                }
                else if (!m_IsRoundEnd.Value)
                {
                    EnsureWinDialogIsHidden();
                    EnsureCameraFocusIsReturnedToNormal();
                }
            }
        }

        void EnsureWinDialogIsShowing()
        {
            if (!m_WinDialog.m_Showing)
            {
                m_WinDialog.Show(m_WinnerName.Value.ToString(), m_WinnerColour.Value);
            }
        }

        void EnsureWinDialogIsHidden()
        {
            if (m_WinDialog.m_Showing)
            {
                m_WinDialog.Hide();
            }
        }

        void EnsureCameraIsFocusedOnWinner()
        {
            if (m_CameraFocusInstance == null)
            {
                var winner = PlayerData.All.Find(player => player.NetworkObjectId == m_WinnerId.Value);
                // A winner who left, or is not spawned here yet, is looked for again next frame.
                if (winner == null) return;
                // Creates the focus only once the winner is found, so a missing winner never
                // leaves a half-built instance behind.
                m_CameraFocusInstance = CameraFocus.Create(m_CameraFocusPrefab);

                // Focuses half a unit above the winner's transform, turned 180 degrees about the
                // vertical axis, with priority 999.
                m_CameraFocusInstance.Attach(
                    winner.transform,
                    translationOffset: Vector3.up * 0.5f,
                    rotationOffset: Vector3.up * 180,
                    priority: 999
                );
            }
        }

        void EnsureCameraFocusIsReturnedToNormal()
        {
            if (m_CameraFocusInstance != null)
            {
                m_CameraFocusInstance.Detach(true);
                m_CameraFocusInstance = null;
            }
        }

        void OnRoundEnd(PlayerData killerData)
        {
            m_IsRoundEnd.Value = true;
            m_WinnerColour.Value = killerData.m_Colour.Value;
            m_WinnerName.Value = killerData.m_PlayerName.Value;
            // This is the PlayerData's NetworkObjectId, which EnsureCameraIsFocusedOnWinner
            // matches against PlayerData.All.
            m_WinnerId.Value = killerData.NetworkObjectId;

            killerData?.GetComponentInChildren<ShootControls>()?.ResetShot();

            // Started only from the server branch of PlayerKilled, so the restart also runs on the
            // server.
            StartCoroutine(RestartRoundAfterDelay(m_RoundEndDuration));
        }

        private IEnumerator RestartRoundAfterDelay(uint duration)
        {
            yield return new WaitForSeconds(duration);

            RestartRound();
        }

        void RestartRound()
        {
            if (IsServer)
            {
                m_IsRoundEnd.Value = false;
                m_WinnerColour.Value = Color.white;
                m_WinnerName.Value = "";

                foreach (var player in PlayerData.All)
                {
                    player.m_Deaths.Value = 0;
                    player.m_Kills.Value = 0;
                }

                // Loops over a copy, so Scrap.All can change while the objects are destroyed.
                foreach (var scrap in Scrap.All.ToArray())
                {
                    Destroy(scrap.gameObject);
                }

                StartCoroutine(RespawnAllPlayers());
            }
        }

        /// <summary>
        /// Players respawn one at a time, two frames apart, so the respawns are spread over several
        /// frames rather than all landing in one. A copy of the list is walked, because players may
        /// join or leave meanwhile; one who left is skipped.
        /// </summary>
        private IEnumerator RespawnAllPlayers()
        {
            foreach (var player in PlayerData.All.ToArray())
            {
                // A player destroyed since the copy was taken compares equal to null under Unity's
                // equality and is skipped.
                if (player == null) continue;
                player.GetComponent<PlayerLife>()?.RespawnPlayer();
                player.GetComponentInChildren<Booster>().Downgrade(full: true);
                yield return null;
                yield return null;
            }
        }
    }
}
