using Unity.Netcode;
using UnityEngine;
using UnityEngine.InputSystem;

namespace torvavan.headshot.Player
{
    /// <summary>
    /// Input callback with an empty body.
    /// </summary>
    public class EditorSudoku : NetworkBehaviour
    {
        public PlayerLife m_PlayerLife;

        public void KillMeImHereKillMeCmonDoItDoItNowKillMe(InputAction.CallbackContext context)
        {
        }
    }
}
