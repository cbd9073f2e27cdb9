/*
 * Keeps the UnityTransport connection data in step with the saved host and port, and starts a
 * host, client or server. Each hostname or port change restarts a coroutine that waits 2 seconds,
 * then resolves the host and sets the connection data. Starting a host or client cancels that wait
 * and resolves at once before the start call. Batch mode starts a server on port 5407 that listens
 * on every interface.
 */
using System.Collections;
using System.Linq;
using System.Net;
using torvavan.headshot.Game;
using Unity.Netcode;
using Unity.Netcode.Transports.UTP;
using UnityEngine;

namespace torvavan.headshot
{
    public class Network : MonoBehaviour
    {
        public static Network instance { get; private set; }
        public NetworkManager m_NetworkManager;
        public int m_MaxPlayers = 8;
        public int m_ServerTickRate = 20;

        private UnityTransport m_Transport;
        private IEnumerator m_UpdateConnectionData;
        
        private void Start()
        {
            instance = this;
            
            // The cast expects the configured transport to be a UnityTransport.
            m_Transport = (UnityTransport)m_NetworkManager.NetworkConfig.NetworkTransport;
            RefreshConnectionDataFromSettings();
            if (Application.isBatchMode) StartServer();
        }

        public void SetHostname(string hostname)
        {
            PlayerPrefs.SetString(Settings.Ip, hostname);
            
            RefreshConnectionDataFromSettings();
        }

        public void SetPort(string port)
        {
            PlayerPrefs.SetString(Settings.Port, port);
            
            RefreshConnectionDataFromSettings();
        }

        public void StartHost()
        {
            FlushConnectionInfoAndStart(() => { m_NetworkManager.StartHost(); });
        }

        public void StartClient()
        {
            FlushConnectionInfoAndStart(() => { m_NetworkManager.StartClient(); });
        }

        public void Disconnect()
        {
            m_NetworkManager.Shutdown(true);
        }

        private void StartServer()
        {
            m_Transport.SetConnectionData("127.0.0.1", 5407, "0.0.0.0");
            Debug.Log($"Starting server...");
            m_NetworkManager.StartServer();
        }

        private void RefreshConnectionDataFromSettings()
        {
            // Restarting the coroutine resets the 2-second delay on every edit, so a burst of
            // edits leads to a single lookup.
            if (m_UpdateConnectionData != null)
            {
                StopCoroutine(m_UpdateConnectionData);
            }

            m_UpdateConnectionData = UpdateConnectionDataAsync();
            StartCoroutine(m_UpdateConnectionData);
        }

        private void FlushConnectionInfoAndStart(System.Action start)
        {
            //  Cancel the update the connection data.
            //
            if (m_UpdateConnectionData != null)
            {
                StopCoroutine(m_UpdateConnectionData);
                m_UpdateConnectionData = null;
            }
            
            // Ensure that the ip and port are up to date.
            //
            ResolveServerHostAndSetConnectionData();
            start?.Invoke();
        }

        private IEnumerator UpdateConnectionDataAsync()
        {
            const float initialDelay = 2;
            
            // Give the user time to make changes before resolving host.
            //
            yield return new WaitForSeconds(initialDelay);

            ResolveServerHostAndSetConnectionData();
            // Clearing the handle records that no update is pending.
            m_UpdateConnectionData = null;
        }

        private void ResolveServerHostAndSetConnectionData()
        {
            const string defaultHost = "play.game-server.example";

            var ip = defaultHost;
            // If the host cannot be resolved, the call returns false and the previous connection
            // data stays in place.
            if (GetIpAddress(PlayerPrefs.GetString(Settings.Ip, defaultHost), ref ip))
            {
                var port = PlayerPrefs.GetString(Settings.Port, "5407");
                // A saved port that is not a number up to 65535 keeps the previous connection data too.
                if (ushort.TryParse(port, out var portNumber)) m_Transport.SetConnectionData(ip, portNumber, "0.0.0.0");
            }
        }

        private bool GetIpAddress(string hostOrIp, ref string ip)
        {
            // Literal IP addresses are used as they are, with no DNS lookup.
            if (IPAddress.TryParse(hostOrIp, out _))
            {
                ip = hostOrIp;
                return true;
            }
            
            try
            {
                // Takes the first address returned. A lookup error or an empty list both end in
                // the catch and return false.
                ip = Dns.GetHostAddresses(hostOrIp).First().ToString();
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
