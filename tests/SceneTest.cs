using System;
using System.IO;
using System.Linq;
using torvavan.headshot.Example;
using torvavan.headshot.Player;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace torvavan.headshot.Tests
{
    /// <summary>
    /// Builds the scene the example builds, with its own preferences file, and steps the loop with
    /// a fixed frame time. The host listens on a free port.
    /// </summary>
    public abstract class SceneTest : IDisposable
    {
        protected const float FrameTime = 1f / 60;
        readonly string m_Prefs = Path.Combine(Path.GetTempPath(), $"headshot-test-{Guid.NewGuid():N}.txt");

        protected SceneTest()
        {
            PlayerPrefs.path = m_Prefs;
            PlayerPrefs.SetString(Settings.Port, "0");
            PlayerPrefs.SetString(Settings.Ip, "127.0.0.1");
            Scene.Build();
            Frames(3);
        }

        public void Dispose()
        {
            Engine.Reset();
            File.Delete(m_Prefs);
        }

        protected static void Frames(int count)
        {
            for (var i = 0; i < count; i++) Program.Step(FrameTime);
        }

        protected static void Seconds(float seconds) => Frames(Mathf.RoundToInt(seconds / FrameTime));

        /// <summary>Types a line as a user would at the example's prompt.</summary>
        protected static void Type(string line) => Program.Run(line);

        protected static T Find<T>(string name) where T : Component => Scene.Find<T>(name);

        /// <summary>Hosts from the menu; returns the host's own player.</summary>
        protected static PlayerData Host()
        {
            Type("click Host");
            Frames(2);
            return PlayerData.All.Single(p => p.IsLocalPlayer);
        }

        /// <summary>A second player joins through the server's connection approval, as a remote client would.</summary>
        protected static PlayerData Join()
        {
            var clientId = NetworkManager.Singleton.ConnectClientInProcess();
            Frames(2);
            return PlayerData.All.Single(p => p.OwnerClientId == clientId);
        }

        /// <summary>A player's input as it reaches the server: the same callbacks, whose RPCs run there.</summary>
        protected static void Press(PlayerData player, string action, object value)
        {
            foreach (var binding in player.GetComponent<PlayerInput>().bindings.Where(b => b.action == action))
                binding.Invoke(value);
        }
    }
}
