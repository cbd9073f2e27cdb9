/*
 * Runs the in-game menu for settings and connecting. Start wires each control to a handler and
 * then loads saved values into the controls. Each handler writes to PlayerPrefs or passes the
 * value to Network or ResolutionManager, then fires the update subscribers. ShowMenu and HideMenu
 * switch the canvas and the cursor lock and fire their own subscribers. Other code subscribes
 * through OnShow, OnHide and OnUpdate, and each call returns an action that removes that one
 * subscription.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using System;
using System.Collections.Generic;
using System.Linq;

namespace torvavan.headshot.Game
{
    public class Menu : MonoBehaviour
    {
        public Canvas m_Canvas;
        public Button m_CloseButton;
        public Button m_QuitButton;
        public Button m_HostButton;
        public Button m_JoinButton;
        public Button m_DisconnectButton;
        public GameObject m_ConnectPanel;
        public GameObject m_DisconnectPanel;
        public TMP_InputField m_ServerIpInput;
        public TMP_InputField m_ServerPortInput;
        public TMP_InputField m_SensitivityInput;
        public TMP_InputField m_VerticalSensitivityInput;
        public TMP_Dropdown m_Resolution;
        public Toggle m_StatsToggle;
        public Slider m_VolumeSlider;

        /// <summary>
        /// Holds the dropdown's option texts in the same order as the dropdown, so a selected index
        /// maps straight back to a "WIDTHxHEIGHT" string.
        /// </summary>
        private List<string> m_ResolutionOptions;

        private Action m_OnShow;
        private Action m_OnHide;
        private Action m_OnUpdate;

        public static void QuitGame()
        {
            Application.Quit();
        }

        /// <summary>
        /// Is false rather than throwing when no canvas is assigned.
        /// </summary>
        public bool m_Showing => m_Canvas?.gameObject.activeSelf ?? false;

        void Start()
        {
            m_CloseButton.onClick.AddListener(HideMenu);
            m_QuitButton.onClick.AddListener(QuitGame);
            m_HostButton.onClick.AddListener(HostGame);
            m_JoinButton.onClick.AddListener(JoinGame);
            m_DisconnectButton.onClick.AddListener(Disconnect);
            m_ServerIpInput.onValueChanged.AddListener(SaveServerIp);
            m_ServerPortInput.onValueChanged.AddListener(SaveServerPort);
            m_SensitivityInput.onValueChanged.AddListener(SaveSensitivity);
            m_VerticalSensitivityInput.onValueChanged.AddListener(SaveVerticalSensitivity);
            m_Resolution.onValueChanged.AddListener(SaveResolution);
            m_StatsToggle.onValueChanged.AddListener(SaveShowStats);
            m_VolumeSlider.onValueChanged.AddListener(SaveVolume);

            // The resolution list is built before the saved values are loaded.
            SetupResolutionDropdown();

            // The listeners are already attached at this point, so these assignments can run the
            // Save handlers, which pass the stored IP and port on to Network.
            m_ServerIpInput.text = PlayerPrefs.GetString(Settings.Ip, "play.game-host.example");
            m_ServerPortInput.text = PlayerPrefs.GetString(Settings.Port, "5407");
            m_SensitivityInput.text = $"{PlayerPrefs.GetFloat(Settings.Sensitivity, 1)}";
            m_VerticalSensitivityInput.text = $"{PlayerPrefs.GetFloat(Settings.VerticalSensitivity, 1)}";
            // Stats are stored as an int, where 1 means on and any other value means off. The
            // default is 1.
            m_StatsToggle.isOn = PlayerPrefs.GetInt(Settings.ShowStats, 1) == 1;
            m_VolumeSlider.value = PlayerPrefs.GetFloat(Settings.Volume, 0.5f);
        }

        /// <summary>
        /// The resolution list is rebuilt on every show, so the dropdown reflects
        /// Screen.resolutions and the stored resolution at that moment.
        /// </summary>
        public void ShowMenu()
        {
            SetupResolutionDropdown();

            Cursor.lockState = CursorLockMode.None;
            m_Canvas.gameObject.SetActive(true);
            m_OnShow?.Invoke();
        }

        public void HideMenu()
        {
            // The cursor stays unlocked while the dev console is open. If there is no console, the
            // cursor is locked.
            if (DevConsole.instance?.m_IsShowing != true)
            {
                Cursor.lockState = CursorLockMode.Locked;
            }
            m_Canvas.gameObject.SetActive(false);
            // Saves the changes made while the menu was open to disk.
            PlayerPrefs.Save();
            m_OnHide?.Invoke();
        }

        /// <summary>
        /// Returns a closure that removes the same delegate. Calling it more than once does nothing
        /// harmful, because removing a delegate that is no longer in the list has no effect.
        /// </summary>
        public Action OnHide(Action onHide)
        {
            m_OnHide += onHide;
            return () => m_OnHide -= onHide;
        }

        public Action OnShow(Action onShow)
        {
            m_OnShow += onShow;
            return () => m_OnShow -= onShow;
        }

        public Action OnUpdate(Action onUpdate)
        {
            m_OnUpdate += onUpdate;
            return () => m_OnUpdate -= onUpdate;
        }

        void Update()
        {
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                if (m_Canvas.gameObject.activeSelf)
                {
                    HideMenu();
                }
                else
                {
                    ShowMenu();
                }
            }
        }

        void HostGame()
        {
            Debug.Log("Hosting game...");
            Network.instance.StartHost();
            HideMenu();
            // Shows the disconnect panel and hides the connect panel once hosting has started.
            // JoinGame does the same, and Disconnect reverses it.
            SetConnectPanelVisibility(true);
        }

        void JoinGame()
        {
            Debug.Log("Joining game...");
            Network.instance.StartClient();
            HideMenu();
            SetConnectPanelVisibility(true);
        }

        void Disconnect()
        {
            Debug.Log("Disconnecting...");
            Network.instance.Disconnect();
            HideMenu();
            SetConnectPanelVisibility(false);
        }

        void SaveServerIp(string serverIp)
        {
            serverIp = serverIp.Trim();
            // Puts the trimmed text back into the field, so the field shows exactly what Network
            // receives.
            m_ServerIpInput.text = serverIp;
            Network.instance.SetHostname(serverIp);
            m_OnUpdate?.Invoke();
        }

        void SaveServerPort(string serverPort)
        {
            serverPort = serverPort.Trim();
            m_ServerPortInput.text = serverPort;
            Network.instance.SetPort(serverPort);
            m_OnUpdate?.Invoke();
        }

        void SaveSensitivity(string sensitivityStr)
        {
            SetSensitivitySetting(Settings.Sensitivity, sensitivityStr, 1);
        }

        void SaveVerticalSensitivity(string sensitivityStr)
        {
            SetSensitivitySetting(Settings.VerticalSensitivity, sensitivityStr, 0.5f);
        }

        /// <summary>
        /// Text that does not parse falls back to the given default. For example, "abc" stores 1
        /// for horizontal sensitivity or 0.5 for vertical.
        /// </summary>
        void SetSensitivitySetting(string setting, string valueString, float @default)
        {
            if (!float.TryParse(valueString, out float value))
            {
                value = @default;
            }
            PlayerPrefs.SetFloat(setting, value);
            m_OnUpdate?.Invoke();
        }

        void SaveResolution(int selectedIndex)
        {
            (var width, var height) = ParseResolution(m_ResolutionOptions[selectedIndex]);
            ResolutionManager.instance.SetResolution(width, height);
            m_OnUpdate?.Invoke();
        }

        void SaveShowStats(bool showStats)
        {
            PlayerPrefs.SetInt(Settings.ShowStats, showStats ? 1 : 0);
            m_OnUpdate?.Invoke();
        }

        void SaveVolume(float volume)
        {
            PlayerPrefs.SetFloat(Settings.Volume, volume);
            m_OnUpdate?.Invoke();
        }

        void SetupResolutionDropdown()
        {
            // Sorts by width only. Formatting drops the refresh rate, so entries that differ only
            // in refresh rate become the same string and Distinct keeps one of them.
            m_ResolutionOptions = Screen.resolutions
                .OrderBy(resolution => resolution.width)
                .Select(resolution => FormatResolution(resolution))
                .Distinct()
                .ToList();

            m_Resolution.ClearOptions();
            m_Resolution.AddOptions(m_ResolutionOptions);

            // Reads the stored preference, not the live screen size.
            var currentResolution = FormatResolution(ResolutionManager.instance.GetResolution());
            // If the stored resolution is not in the list, FindIndex returns -1 and the selection is
            // left as it is, so no other resolution is applied.
            var index = m_Resolution.options.FindIndex(option => option.text == currentResolution);
            if (index >= 0) m_Resolution.value = index;
        }

        string FormatResolution(Resolution resolution)
        {
            return $"{resolution.width}x{resolution.height}";
        }

        (int width, int height) ParseResolution(string resolution)
        {
            var segments = resolution.Split('x');
            // Expects exactly the "WIDTHxHEIGHT" form that FormatResolution produces.
            return (int.Parse(segments[0]), int.Parse(segments[1]));
        }

        /// <summary>
        /// Keeps exactly one of the two panels active at a time.
        /// </summary>
        void SetConnectPanelVisibility(bool isConnected)
        {
            m_ConnectPanel.SetActive(!isConnected);
            m_DisconnectPanel.SetActive(isConnected);
        }
    }
}
