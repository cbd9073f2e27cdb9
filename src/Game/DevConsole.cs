/*
 * Runs the in-game developer console, which parses submitted lines from a text field into commands
 * and answers them with lines added to a log container. Show binds the console to the
 * DevConsoleController that opened it, and Hide clears that binding, so commands are routed
 * through that controller while the console is showing. Other code reaches the active console
 * through the static instance and can subscribe to show and hide events.
 */
using System;
using Unity.Netcode;
using UnityEngine;

using TMPro;

namespace torvavan.headshot.Game
{
    public class DevConsole : MonoBehaviour
    {
        public Canvas m_Canvas;
        public TMP_InputField m_Input;
        public Transform m_LogOutputContainer;
        public DevConsoleOutputLog m_LogOutputPrefab;

        Action m_OnShow, m_OnHide;

        DevConsoleController m_Controller;

        public static DevConsole instance { get; private set; }
        /// <summary>
        /// Visibility is read from the canvas object itself, so Show and Hide do nothing when the
        /// state already matches.
        /// </summary>
        public bool m_IsShowing => m_Canvas.gameObject.activeSelf;

        void OnEnable()
        {
            instance = this;
            m_Input.onSubmit.AddListener(OnInputSubmit);
        }

        void OnDisable()
        {
            m_Input.onSubmit.RemoveListener(OnInputSubmit);
            if (instance == this) instance = null;
        }

        public void Show(DevConsoleController controller)
        {
            if (!m_IsShowing)
            {
                // Stores the caller so HandleCommand can send commands through it, and unlocks the
                // cursor so the input field can be clicked.
                m_Controller = controller;
                Cursor.lockState = CursorLockMode.None;
                m_Canvas.gameObject.SetActive(true);
                m_OnShow?.Invoke();
                m_Input.ActivateInputField();
            }
        }

        public void Hide()
        {
            if (m_IsShowing)
            {
                m_Controller = null;
                Cursor.lockState = CursorLockMode.Locked;
                m_Canvas.gameObject.SetActive(false);
                m_OnHide?.Invoke();
                m_Input.DeactivateInputField();
            }
        }

        /// <summary>
        /// Returns an action that removes the same callback, so the subscriber can unsubscribe
        /// without keeping a reference to the console.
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

        public void LogMessage(string text, Color? colour = null)
        {
            var line = Instantiate(m_LogOutputPrefab, m_LogOutputContainer);
            line.Init(text, colour);
        }

        public void LogError(string text) => LogMessage(text, DevConsoleOutputLog.ErrorColour);

        public void LogEcho(string text) => LogMessage(text, DevConsoleOutputLog.EchoColour);

        void OnInputSubmit(string commandText)
        {
            if (!string.IsNullOrEmpty(commandText))
            {
                // Clearing and refocusing the field lets the next command be typed at once; empty
                // submissions are ignored and leave the field as it is.
                m_Input.text = "";
                m_Input.ActivateInputField();
                HandleCommand(commandText, () => LogEcho(commandText));
            }
        }

        void HandleCommand(string commandText, Action commandEcho)
        {
            // Splitting on single spaces, "set speed 1.5" gives three parts and reaches
            // SetCommand("speed", "1.5"), while "set speed" has two parts and logs fail.
            var parts = commandText.Split(' ');
            // get and set are matched only while the replicated login flag is true; otherwise they
            // fall through and the final error line reports them.
            if (m_Controller.m_LoggedIn.Value)
            {
                switch (parts[0])
                {
                    case "get":
                        commandEcho();
                        if (parts.Length > 1) m_Controller.GetCommand(parts[1]);
                        else LogError("fail");
                        return;
                    case "set":
                        commandEcho();
                        if (parts.Length > 2) m_Controller.SetCommand(parts[1], parts[2]);
                        else LogError("fail");
                        return;
                }
            }
            switch (parts[0])
            {
                case "name":
                    commandEcho();
                    LogMessage(m_Controller.GetComponent<Player.PlayerData>().m_PlayerName.Value.ToString());
                    return;
                case "login":
                    // Login echoes a masked line instead of calling commandEcho, so the password
                    // never appears in the log.
                    LogEcho("login ***");
                    if (parts.Length > 1) m_Controller.Login(parts[1]);
                    else LogError("fail");
                    return;
            }
            LogError(commandText);
        }
    }
}
