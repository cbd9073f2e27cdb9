/*
 * Tests the settings behind the menu: the defaults shown when nothing is saved, the value saved
 * when a sensitivity fails to parse, the two-second quiet wait before an address reaches the
 * transport, and a failed name lookup that leaves the transport's address as it was. A separate
 * test drives SmoothedValue directly, without a scene.
 */
using System.IO;
using TMPro;
using torvavan.headshot.Stats;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace torvavan.headshot.Tests
{
    /// <summary>The rules the menu's jobs rest on: defaults, address resolution, smoothing.</summary>
    public class SettingsRulesTests : MenuSceneTest
    {
        [Fact]
        public void WithoutSavedSettingsTheMenuShowsTheDefaults()
        {
            // Deleting the preferences file before restarting leaves nothing saved to load, so
            // every field falls back to its default.
            File.Delete(PlayerPrefs.path);
            Restart();
            Frames(2);

            Assert.Equal(new[] { "play.game-host.example", "5407", "1", "1" },
                new[] { Text("Address"), Text("Port"), Text("Sensitivity"), Text("VerticalSensitivity") });
            Assert.True(Find<Toggle>("Stats").isOn);
            Assert.True(Find<Canvas>("FPS").gameObject.activeSelf);
            Assert.Equal(0.5f, Find<Slider>("Volume").value);
            Assert.Equal("1920x1080", Selected(Find<TMP_Dropdown>("Resolution")));
        }

        [Fact]
        public void SensitivityThatDoesNotParseSavesTheDefault()
        {
            Type("type Sensitivity abc");
            Type("type VerticalSensitivity -");
            Assert.Equal(1f, PlayerPrefs.GetFloat(Settings.Sensitivity));
            Assert.Equal(0.5f, PlayerPrefs.GetFloat(Settings.VerticalSensitivity));
        }

        [Fact]
        public void AnAddressIsResolvedOnlyAfterTwoQuietSecondsAndAnIpIsUsedAsItIs()
        {
            var before = Transport.ConnectionData.Address;
            Type("type Address 10.0.0.1");
            // The second edit comes one second after the first. 1.9 seconds later the address is
            // still under two quiet seconds, so it is unchanged; 0.2 more makes 2.1, which applies
            // it.
            Seconds(1);
            Type("type Address 10.0.0.2");
            Seconds(1.9f);
            Assert.Equal(before, Transport.ConnectionData.Address);
            Seconds(0.2f);
            Assert.Equal("10.0.0.2", Transport.ConnectionData.Address);
        }

        [Fact]
        public void ANameThatDoesNotResolveKeepsThePreviousConnectionData()
        {
            Type("type Address 10.0.0.1");
            Seconds(2.1f);
            Type("type Address no-such-host.invalid");
            Seconds(2.1f);
            Assert.Equal("no-such-host.invalid", PlayerPrefs.GetString(Settings.Ip));
            Assert.Equal("10.0.0.1", Transport.ConnectionData.Address);
        }
    }

    public class SmoothedValueTests
    {
        [Fact]
        public void TheValueChangesByFullBatchesOverAWindowOfSizeMinusOne()
        {
            var smoothed = new SmoothedValue(windowSize: 4, updateFrequency: 2);
            smoothed.Add(10);
            Assert.Equal(0, smoothed.m_Value);
            smoothed.Add(20);
            smoothed.Add(30);
            // 15 is the mean of 10 and 20, and 30 is the mean of 20, 30 and 40, so after the
            // fourth value the average covers only the last three.
            Assert.Equal(15, smoothed.m_Value);
            smoothed.Add(40);
            Assert.Equal(30, smoothed.m_Value);
        }
    }
}
