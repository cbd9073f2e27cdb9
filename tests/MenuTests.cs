/*
 * Drives the settings menu with typed commands and checks what each command leaves behind:
 * widgets, saved preferences, screen size, network transport, audio volumes and whether player
 * input is blocked. MenuSceneTest adds a restart that rebuilds the scene but keeps the preferences
 * file. It also adds short readers for input text, menu visibility, the transport and a dropdown's
 * chosen label. PlayerPrefs, Screen, Cursor and Application are shared by all tests, so the quit
 * flag set by clicking Quit is cleared in a finally block. Transport checks wait 2.1 seconds of
 * play after typing, because the typed values are only expected there after that.
 */
using System.Linq;
using System.Net;
using TMPro;
using torvavan.headshot.Example;
using torvavan.headshot.Player;
using torvavan.headshot.Player.Alertness;
using Unity.Netcode;
using Unity.Netcode.Transports.UTP;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace torvavan.headshot.Tests
{
    public abstract class MenuSceneTest : SceneTest
    {
        /// <summary>A new start of the game with the settings file on disk.</summary>
        protected static void Restart()
        {
            // Engine.Reset is bracketed by saving and restoring the path, so Scene.Build reads the
            // same settings file that earlier typed commands wrote.
            var path = PlayerPrefs.path;
            Engine.Reset();
            PlayerPrefs.path = path;
            Scene.Build();
        }

        protected static string Text(string input) => Find<TMP_InputField>(input).text;
        protected static bool MenuShown => Find<Canvas>("Menu").gameObject.activeSelf;
        protected static UnityTransport Transport => (UnityTransport)NetworkManager.Singleton.NetworkConfig.NetworkTransport;
        /// <summary>
        /// Reads the label at the dropdown's current index, so an index outside the options list
        /// throws rather than returning a default.
        /// </summary>
        protected static string Selected(TMP_Dropdown d) => d.options[d.value].text;
    }

    /// <summary>The menu's jobs (1 to 7 of JOBS.md), driven as a user would.</summary>
    public class MenuTests : MenuSceneTest
    {
        [Fact]
        public void StartShowsTheMenuWithTheSettingsSavedLastTime()
        {
            // Every value is changed before the restart. Each later assertion can then only pass
            // if start-up read that value back from the saved file.
            foreach (var line in new[] { "type Address 127.0.0.2", "type Port 6000", "type Sensitivity 2",
                         "type VerticalSensitivity 0.7", "set Stats off", "set Volume 0.3", "set Resolution 1600x900", "click Close" })
                Type(line);
            // The screen is forced back to 1920x1080 first. Seeing 1600x900 afterwards then proves
            // start-up applied the saved resolution rather than keeping the last one.
            Screen.SetResolution(1920, 1080, Screen.fullScreenMode);
            Restart();
            Frames(2);

            Assert.True(MenuShown);
            Assert.Equal(CursorLockMode.None, Cursor.lockState);
            Assert.Equal(new[] { "127.0.0.2", "6000", "2", "0.7" },
                new[] { "Address", "Port", "Sensitivity", "VerticalSensitivity" }.Select(Text));
            Assert.False(Find<Toggle>("Stats").isOn);
            Assert.False(Find<Canvas>("FPS").gameObject.activeSelf);
            Assert.Equal(0.3f, Find<Slider>("Volume").value);
            Assert.Equal("1600x900", Selected(Find<TMP_Dropdown>("Resolution")));
            Assert.Equal((1600, 900), (Screen.width, Screen.height));
            // The typed address and port are only expected in the transport after 2.1 seconds, so
            // the transport is read after that wait.
            Seconds(2.1f);
            Assert.Equal(("127.0.0.2", (ushort)6000), (Transport.ConnectionData.Address, Transport.ConnectionData.Port));
            Assert.Equal(0.3f, Find<AudioSource>("Music").volume, 4);
        }

        [Fact]
        public void AddressAndPortAreTrimmedSavedAndResolved()
        {
            // The doubled and trailing spaces are part of the typed text. The fields and the saved
            // prefs must both hold the trimmed value.
            Type("type Address  localhost ");
            Type("type Port  6001 ");

            Assert.Equal(("localhost", "6001"), (Text("Address"), Text("Port")));
            Assert.Equal(("localhost", "6001"), (PlayerPrefs.GetString(Settings.Ip), PlayerPrefs.GetString(Settings.Port)));
            Seconds(2.1f);
            // The host name must reach the transport as a parsed loopback address, not as the text
            // "localhost".
            Assert.True(IPAddress.IsLoopback(IPAddress.Parse(Transport.ConnectionData.Address)));
            Assert.Equal(6001, Transport.ConnectionData.Port);

            // A port that is no number keeps the previous connection data, and hosting still starts.
            Type("type Port 0");
            Seconds(2.1f);
            // 70000 is above 65535, the largest value a ushort port can hold. The text is still
            // saved as typed, and hosting still listens on the earlier data.
            Type("type Port 70000");
            Host();
            Assert.True(NetworkManager.Singleton.IsListening);
            Assert.Equal("70000", PlayerPrefs.GetString(Settings.Port));
        }

        [Fact]
        public void LookAndHeadSteeringScaleBySensitivity()
        {
            Type("type Sensitivity 2");
            Type("type VerticalSensitivity 0.5");
            Assert.Equal((2f, 0.5f), (PlayerPrefs.GetFloat(Settings.Sensitivity), PlayerPrefs.GetFloat(Settings.VerticalSensitivity)));
            var player = Host();
            var head = player.GetComponentInChildren<ShootControls>();

            var yaw = player.transform.eulerAngles.y;
            Type("Look 10 4");
            Frames(1);
            // One look unit turns 0.1 degree times the sensitivity, so 10 units at sensitivity 2
            // add 2 degrees of yaw.
            Assert.Equal(yaw + 10 * 0.1f * 2, player.transform.eulerAngles.y, 3);
            // Pitch uses both sensitivities: 4 × 0.1 × 2 × 0.5 = 0.4 degrees negative, which euler
            // angles report as 359.6 because they wrap into 0 to 360.
            Assert.Equal(360 - 4 * 0.1f * 2 * 0.5f, head.m_Head.localEulerAngles.x, 3);

            // A mouse moving steadily gives the same delta on consecutive frames; each one turns.
            void Steadily(float x) { for (var i = 0; i < 2; i++) { Press(player, "Look", new Vector2(x, 0)); Frames(1); } }
            // Two frames of 5 units add 10 more, for 20 units in all, which is 4 degrees past the
            // starting yaw.
            Steadily(5);
            Assert.Equal(yaw + 20 * 0.1f * 2, player.transform.eulerAngles.y, 3);

            // With the head shot off, the same Look input turns the head's own yaw, checked from
            // its yaw at this moment.
            Type("Shoot 1");
            Frames(1);
            var headYaw = head.transform.localEulerAngles.y;
            Type("Look 10 0");
            Frames(1);
            Assert.Equal(headYaw + 10 * 0.1f * 2, head.transform.localEulerAngles.y, 3);
            // This idle frame must add no turn: the final total counts only the typed 10 units and
            // the steady 10.
            Frames(1);
            Steadily(5);
            Assert.Equal(headYaw + 20 * 0.1f * 2, head.transform.localEulerAngles.y, 3);
        }

        [Fact]
        public void ResolutionListsEachSizeOnceAndAppliesTheChoice()
        {
            var dropdown = Find<TMP_Dropdown>("Resolution");
            // Four sizes are listed, each only once, and 1920x1080 is the choice at start.
            Assert.Equal(new[] { "1280x720", "1600x900", "1920x1080", "2560x1440" }, dropdown.options.Select(o => o.text));
            Assert.Equal("1920x1080", Selected(dropdown));
            var mode = Screen.fullScreenMode;

            Type("set Resolution 1280x720");
            Assert.Equal((1280, 720), (PlayerPrefs.GetInt(Settings.ResolutionWidth), PlayerPrefs.GetInt(Settings.ResolutionHeight)));
            // Changing resolution keeps the full-screen mode read before the change.
            Assert.Equal((1280, 720, mode), (Screen.width, Screen.height, Screen.fullScreenMode));
            // Closing and reopening the menu must not append the sizes again, and the saved choice
            // must stay selected.
            Type("key Escape");
            Frames(1);
            Type("key Escape");
            Frames(1);
            Assert.Equal(4, dropdown.options.Count);
            Assert.Equal("1280x720", Selected(dropdown));
        }

        [Fact]
        public void StatsShowASmoothedFrameRateInAColourBetweenBadAndGood()
        {
            var display = Find<TextMeshProUGUI>("FrameRate");
            // 200 steps of 1/40 s fill the smoothing with 40 fps. At that rate the colour is 1.5
            // times (2/3, 1/3, 0.1), a point between the bad and good colours.
            for (var i = 0; i < 200; i++) Program.Step(1f / 40);
            Assert.Equal("40", display.text);
            Assert.True(display.color == 1.5f * new Color(2 / 3f, 1 / 3f, 0.1f), $"{display.color}");
            for (var i = 0; i < 20; i++) Program.Step(1f / 50);
            Assert.Equal("41", display.text); // (129 * 40 + 20 * 50) / 149

            // Turning stats off hides the counter and stores 0 under ShowStats; turning it back on
            // shows the counter again.
            Type("set Stats off");
            Assert.False(display.gameObject.activeInHierarchy);
            Assert.Equal(0, PlayerPrefs.GetInt(Settings.ShowStats));
            Type("set Stats on");
            Assert.True(display.gameObject.activeInHierarchy);
        }

        [Fact]
        public void VolumeIsSavedAndMusicAndAlertAudioFollowIt()
        {
            var music = Find<AudioSource>("Music");
            Seconds(1);
            Type("set Volume 0.3");
            Assert.Equal(0.3f, PlayerPrefs.GetFloat(Settings.Volume));
            Assert.Equal(0.3f, music.volume, 4);

            // The joined player is placed 3 units from the host, and 3 seconds pass so that
            // alertness rises above 0.5 before volumes are compared.
            var host = Host();
            Join().transform.position = host.transform.position + new Vector3(3, 0, 0);
            Seconds(3);
            // Hosting leaves the menu closed, so Escape here opens it before the volume change.
            Type("key Escape");
            Frames(1);
            Type("set Volume 0.8");
            Frames(1);
            Assert.Equal(0.8f, music.volume, 4);
            var alertness = Alertness.instance.m_Alertness.Value;
            Assert.True(alertness > 0.5f);
            // Each alert layer's volume must equal the menu volume times its curve at the current
            // alertness, for example 0.8 × curve(alertness), to two places.
            foreach (var layer in Find<AlertAudio>("AlertAudio").m_AudioSources)
                Assert.Equal(0.8f * layer.m_AlertnessVolumeCurve.Evaluate(alertness), layer.m_Source.volume, 2);
        }

        [Fact]
        public void EscapeAndCloseToggleTheMenuLockTheCursorAndSaveTheSettings()
        {
            Assert.True(MenuShown);
            Type("set Volume 0.25");
            Type("key Escape");
            Frames(1);
            Assert.False(MenuShown);
            Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
            // Reassigning the path makes the next read come from the file, so the check covers the
            // save that Escape triggered, not an in-memory value.
            PlayerPrefs.path = PlayerPrefs.path;
            Assert.Equal(0.25f, PlayerPrefs.GetFloat(Settings.Volume));

            Type("key Escape");
            Frames(1);
            Assert.True(MenuShown);
            Assert.Equal(CursorLockMode.None, Cursor.lockState);
            Type("click Close");
            Frames(1);
            Assert.False(MenuShown);
            Assert.Equal(CursorLockMode.Locked, Cursor.lockState);

            Type("key Escape");
            Frames(1);
            try
            {
                Type("click Quit");
                Assert.True(Application.hasQuit);
            }
            finally
            {
                // The quit flag is shared with every later test, so it is cleared even when the
                // assertion throws.
                Application.hasQuit = false;
            }
        }

        [Fact]
        public void PlayerInputIsBlockedWhileTheMenuOrTheConsoleIsOpen()
        {
            var player = Host();
            var controls = player.GetComponent<PlayerControls>();
            // Escape and the console each block input while open, and typing the same command
            // again closes what it opened.
            foreach (var open in new[] { "key Escape", "Console 0" })
            {
                Type(open);
                Frames(1);
                var start = player.transform.position;
                Type("Move 0 1");
                Frames(30);
                Assert.True(controls.IsBlocked());
                Assert.Equal(start, player.transform.position);
                // Move is released before closing, so input held during one opener does not carry
                // into the next check.
                Type("Move 0 0");
                Type(open);
                Frames(1);
                Assert.False(controls.IsBlocked());
            }
            // With both closed, the same Move input does move the player.
            Type("Move 0 1");
            var before = player.transform.position;
            Frames(30);
            Assert.NotEqual(before, player.transform.position);
        }
    }
}
