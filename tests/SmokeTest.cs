using Xunit;

namespace torvavan.headshot.Tests
{
    public class SmokeTest : SceneTest
    {
        [Fact]
        public void HostSpawnsAPlayer()
        {
            var player = Host();
            Assert.NotEqual("", player.m_PlayerName.Value.ToString());
        }
    }
}
