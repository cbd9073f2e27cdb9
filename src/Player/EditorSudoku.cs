/*
 * An input callback that calls PlayerLife's suicide server RPC whenever the bound action reads
 * above zero.
 */
using Unity.Netcode;
using UnityEngine;
using UnityEngine.InputSystem;

namespace torvavan.headshot.Player
{
    public class EditorSudoku : NetworkBehaviour
    {
        public PlayerLife m_PlayerLife;

        public void KillMeImHereKillMeCmonDoItDoItNowKillMe(InputAction.CallbackContext context)
        {
            if (context.ReadValue<float>() > 0) m_PlayerLife.SuicideServerRpc();
        }
    }
}
