/*
 * Links an input action to the scoreboard. A value above zero shows it and zero hides it, which
 * matches holding and releasing a key. Nothing happens if no scoreboard is enabled.
 */
using UnityEngine.InputSystem;
using UnityEngine;

namespace torvavan.headshot.Game
{
    public class ScoreboardController : MonoBehaviour
    {
        public void ToggleScoreboard(InputAction.CallbackContext context)
        {
            if (context.ReadValue<float>() > 0)
            {
                Scoreboard.instance?.Show();
            }
            else
            {
                Scoreboard.instance?.Hide();
            }
        }
    }
}
