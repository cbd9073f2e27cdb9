/*
 * Sends console commands from the local client to the server and routes each answer back to the
 * sender only. Login, GetCommand and SetCommand tag their server call with the local client id.
 * The server then uses CallForPlayer to build RPC parameters that target just that id. The server
 * sets the networked m_LoggedIn flag on login and checks it again before reading or changing the
 * GameConfigManager multipliers.
 */
using Unity.Netcode;
using UnityEngine;
using UnityEngine.InputSystem;

namespace torvavan.headshot.Game
{
    public class DevConsoleController : NetworkBehaviour
    {
        public void ToggleDevConsole(InputAction.CallbackContext context)
        {
            // Acts on release only: while the key is held, the read value is above zero and the
            // call returns, so one press toggles once.
            if (context.ReadValue<float>() > 0) return;
            var devConsole = DevConsole.instance;
            if (devConsole?.m_Canvas.gameObject.activeSelf == true)
            {
                devConsole?.Hide();
            }
            else
            {
                devConsole?.Show(this);
            }
        }

        public NetworkVariable<bool> m_LoggedIn = new();

        public void Login(string pass)
            => CallForLocalPlayer((ulong sender) => LoginCommandServerRpc(sender, pass));

        public void GetCommand(string property)
            => CallForLocalPlayer((ulong sender) => GetCommandServerRpc(sender, property));

        public void SetCommand(string property, string value)
            => CallForLocalPlayer((ulong sender) => SetCommandServerRpc(sender, property, value));

        [ServerRpc]
        void LoginCommandServerRpc(ulong sender, string pass)
        {
            // The expected password comes from an environment variable on the server, with a
            // built-in fallback when it is unset.
            var expectedPass = System.Environment.GetEnvironmentVariable("HEADSHOT_ADMIN_PASS") ?? "pass1";
            // Any wrong attempt also clears the flag, so a failed login after a good one logs the
            // player out.
            m_LoggedIn.Value = pass == expectedPass;
            CallForPlayer((rpcParams) => HandleLoginOnClientRpc(m_LoggedIn.Value, rpcParams), sender);
        }

        [ClientRpc]
        void HandleLoginOnClientRpc(bool loggedIn, ClientRpcParams _ = default)
        {
            if (loggedIn) DevConsole.instance.LogMessage("success");
            else DevConsole.instance.LogError("fail");
        }

        void CallForLocalPlayer(System.Action<ulong> callServerRpc)
            => callServerRpc(NetworkManager.Singleton.LocalClientId);

        void CallForPlayer(System.Action<ClientRpcParams> callClientRpc, ulong clientId)
            => callClientRpc(new ClientRpcParams
            {
                Send = new ClientRpcSendParams
                {
                    TargetClientIds = new ulong[] { clientId }
                }
            });

        [ServerRpc]
        void GetCommandServerRpc(ulong sender, string property)
        {
            if (!m_LoggedIn.Value)
            {
                // The client shows an empty reply as unknown, so a request made while not logged
                // in looks the same as a request for an unknown property.
                CallForPlayer((rpcParams) => GetSetCommandClientRpc("", rpcParams), sender);
                return;
            }
            // Stays empty for any property other than the four listed, which gives the same
            // unknown reply.
            string value = "";
            switch(property)
            {
                case "speed":
                    value = $"{GameConfigManager.instance.m_PlayerSpeedMultiplier}";
                    break;
                case "headspeed":
                    value = $"{GameConfigManager.instance.m_HeadSpeedMultiplier}";
                    break;
                case "gravity":
                    value = $"{GameConfigManager.instance.m_GravityMultiplier}";
                    break;
                case "jump":
                    value = $"{GameConfigManager.instance.m_JumpMultiplier}";
                    break;
            }
            CallForPlayer((rpcParams) => GetSetCommandClientRpc(value, rpcParams), sender);
        }

        [ClientRpc]
        void GetSetCommandClientRpc(string value, ClientRpcParams _ = default)
        {
            // Shared by get and set: set sends ok on success and an empty string on failure.
            if (string.IsNullOrEmpty(value)) DevConsole.instance.LogError("unknown");
            else DevConsole.instance.LogMessage(value);
        }

        [ServerRpc]
        void SetCommandServerRpc(ulong sender, string property, string value)
        {
            if (!m_LoggedIn.Value)
            {
                CallForPlayer((rpcParams) => GetSetCommandClientRpc("", rpcParams), sender);
                return;
            }
            var handled = true;
            try
            {
                // float.Parse follows the server's current culture and throws on text it cannot
                // read, such as "fast"; the catch turns that into the unknown reply instead of
                // letting the exception escape.
                switch(property)
                {
                    case "speed":
                        GameConfigManager.instance.m_PlayerSpeedMultiplier = float.Parse(value);
                        break;
                    case "headspeed":
                        GameConfigManager.instance.m_HeadSpeedMultiplier = float.Parse(value);
                        break;
                    case "gravity":
                        GameConfigManager.instance.m_GravityMultiplier = float.Parse(value);
                        break;
                    case "jump":
                        GameConfigManager.instance.m_JumpMultiplier = float.Parse(value);
                        break;
                    default:
                        handled = false;
                        break;
                }
            }
            catch
            {
                handled = false;
            }
            CallForPlayer((rpcParams) => GetSetCommandClientRpc(handled ? "ok" : "", rpcParams), sender);
        }
    }
}
