/*
 * Plays whole features through a hosted player, sometimes joined by a second one. It checks the
 * positions, speeds, timers and UI that result for spawning, walking and sliding, the flying and
 * boosting head, scrap drops, farts, zoom, falling off the map, synced music and suicide.
 * AtSpawnPoint, Heading and Near are shared helpers: an exact spawn match, a Move command built
 * from signs, and a 0.01-unit distance check. Figures assume a walk of 5 units a second, a sprint
 * of 7.5, a look of 0.1 degree per unit and a head that flies 5 units a second.
 */
using System.Linq;
using torvavan.headshot.Example;
using torvavan.headshot.Game;
using torvavan.headshot.Player;
using torvavan.headshot.Player.Boosting;
using torvavan.headshot.Player.Farts;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace torvavan.headshot.Tests
{
    /// <summary>One test a job (JOBS.md 8, 11, 12, 16, 17, 20, 21, 22, 23), as a user plays it.</summary>
    public class PlayTests : SceneTest
    {
        /// <summary>
        /// Uses exact equality, so a player nudged even slightly off its spawn point does not
        /// count.
        /// </summary>
        internal static bool AtSpawnPoint(Component player) => Scene.SpawnPoints.Any(p => p == player.transform.position);

        /// <summary>Types a Move that heads the (unturned) player from where it stands along the signs given.</summary>
        internal static string Heading(float x, float z) => $"Move {System.Math.Sign(x)} {System.Math.Sign(z)}";

        internal static void Near(Vector3 expected, Vector3 actual) =>
            Assert.True((expected - actual).magnitude < 0.01f, $"expected {expected}, got {actual}");

        [Fact]
        public void HostSpawnsNamedColouredPlayerTheCameraFollows()
        {
            var player = Host();
            var other = Join();

            Assert.True(AtSpawnPoint(player) && AtSpawnPoint(other));
            Assert.NotEqual(player.transform.position, other.transform.position);
            Assert.Matches("^[A-Z][a-z]+ [A-Z][a-z]+$", player.m_PlayerName.Value.ToString());
            Assert.NotEqual(player.m_PlayerName.Value, other.m_PlayerName.Value);
            // The service holds 6 colours, and the host's colour is not among them.
            Assert.Equal(6, PlayerColourService.instance.m_Colours.Count);
            Assert.DoesNotContain(player.m_Colour.Value, PlayerColourService.instance.m_Colours);
            Assert.NotEqual(Color.white, player.GetComponentInChildren<Renderer>().shownColour);
            Near(player.GetComponentInChildren<CameraZoom>().transform.position, Camera.main.transform.position);
            // The death effect waits 100 units below the map until it is used.
            Assert.Equal(Vector3.up * -100, Find<PlayerDeathEffects>("DeathEffects(Clone)").transform.position);
        }

        [Fact]
        public void PlayerWalksSprintsTurnsJumpsAndSlides()
        {
            var body = Host().transform;
            var start = body.position;
            Type("Move 0 1");
            Seconds(1);
            // Walking covers 5 units in a second. A further second of sprint brings the total to
            // 12.5, so sprinting covers 7.5 units a second.
            Assert.Equal(start.z + 5, body.position.z, 2);
            Type("Sprint 1");
            Seconds(1);
            Assert.Equal(start.z + 12.5f, body.position.z, 2);
            Type("Sprint 0");
            Type("Move 0 0");
            // 900 look units turn the body 90 degrees, so forward becomes +x.
            Type("Look 900 0");
            Frames(2);
            Assert.Equal(90, body.eulerAngles.y, 1);

            Type("Jump");
            Seconds(0.5f);
            Assert.True(body.position.y > 1);
            // Crouching in the air brings the body to the floor and slides it about 6 units along
            // x, where it stays after crouch is released.
            Type("Crouch 1");
            Seconds(1);
            Assert.Equal(0, body.position.y, 3);
            Assert.Equal(start.x + 6, body.position.x, 0.05f);
            Type("Crouch 0");
            Seconds(1);
            Assert.Equal(start.x + 6, body.position.x, 0.05f);
        }

        [Fact]
        public void ShotHeadFliesSteersBoostsAndResets()
        {
            Host();
            var head = Find<ShootControls>("HeadBase").transform;
            var rest = head.position;
            Type("Shoot 1");
            Seconds(1);
            // The shot head flies forward 5 units a second from its rest position.
            Near(rest + new Vector3(0, 0, 5), head.position);
            Type("Look 900 0");
            Frames(1);
            Assert.Equal(90, head.eulerAngles.y, 1);

            var before = head.position;
            Type("Boost 1");
            Seconds(0.5f);
            // Boosting after the turn moves the head 3 units along x in 0.5 s and takes the meter
            // down to about 0.55.
            Near(before + new Vector3(3, 0, 0), head.position);
            var meter = Find<Slider>("Boost");
            Assert.Equal(0.55f, meter.value, 0.02f);
            var fx = Find<BoostFx>("BoostingFx");
            Assert.True(fx.m_Boosting);
            Type("Boost 0");
            Seconds(1);
            // A second without boost recharges the meter by about 0.1.
            Assert.Equal(0.65f, meter.value, 0.02f);
            Assert.False(fx.m_Boosting);

            Type("Shoot 0");
            Frames(3);
            // Releasing Shoot puts the head back at rest within 3 frames and removes the boost
            // meter.
            Near(rest, head.position);
            Assert.Null(Find<Slider>("Boost"));
        }

        [Fact]
        public void ScrapDropsEveryPeriodAndRaisesTheBooster()
        {
            var player = Host();
            var spawner = Find<ScrapSpawner>("ScrapSpawner");
            // One scrap lies at the centre once hosting starts, and the drop sound is playing.
            Assert.Equal(new Vector3(0, 0.5f, 0), Scrap.All.Single().transform.position);
            Assert.True(spawner.m_SpawnAudio.isPlaying);

            var booster = player.GetComponent<Booster>();
            // Heading toward the origin for 5 s picks up the scrap and raises the booster to its
            // second stage.
            Type(Heading(-player.transform.position.x, -player.transform.position.z));
            Seconds(5);
            Type("Move 0 0");
            Assert.Empty(Scrap.All);
            Assert.Same(booster.m_Stages[1], booster.m_ActiveStage);

            // No new drop comes within 55 s of the walk starting, and one arrives by 60.5 s with
            // the sound playing again.
            Seconds(50);
            Assert.Empty(Scrap.All);
            Assert.False(spawner.m_SpawnAudio.isPlaying);
            Seconds(5.5f);
            Assert.Single(Scrap.All);
            Assert.True(spawner.m_SpawnAudio.isPlaying);
        }

        [Fact]
        public void FartSlowsAndStinksOthersButNotTheFarter()
        {
            var host = Host();
            var farter = Join();
            var way = host.transform.position - farter.transform.position;
            // The joined player walks toward the host at 5 units a second just long enough to stop
            // 2 units short, then farts.
            Press(farter, "Move", new Vector2(way.x, way.z).normalized);
            Seconds((way.magnitude - 2) / 5);
            Press(farter, "Move", Vector2.zero);
            Press(farter, "Fart", 1f);
            Frames(2);

            var cloud = Find<Fart>("FartCloud(Clone)");
            Assert.Equal(farter.transform.position, cloud.transform.position);
            Assert.True(cloud.m_AudioSource.isPlaying);
            // The host inside the cloud moves at half speed and sees the Juice overlay almost
            // opaque.
            Assert.Equal(0.5f, host.GetComponent<PlayerModifiers>().m_MovementMultiplier, 2);
            Assert.True(Find<Image>("Juice").color.a > 0.9f);
            Assert.Equal(1, farter.GetComponent<PlayerModifiers>().m_MovementMultiplier);

            // The host walks on away from the farter for 3 s. After a further 3.1 s the slow and
            // the overlay are both gone.
            Type(Heading(way.x, way.z));
            Seconds(3);
            Type("Move 0 0");
            Seconds(3.1f);
            Assert.Equal(1, host.GetComponent<PlayerModifiers>().m_MovementMultiplier);
            Assert.Equal(0, Find<Image>("Juice").color.a);
        }

        [Fact]
        public void ZoomMovesTheCameraUnlessBlocked()
        {
            Host();
            var camera = Camera.main.transform;
            var start = camera.position;
            // One zoom step moves the camera 0.2 units along z, and Zoom 0 leaves it where it is.
            Type("Zoom 1");
            Frames(1);
            Near(start - new Vector3(0, 0, 0.2f), camera.position);
            Type("Zoom -1");
            Type("Zoom -1");
            Frames(1);
            Near(start + new Vector3(0, 0, 0.2f), camera.position);
            Type("Zoom 0");
            Frames(1);
            Near(start + new Vector3(0, 0, 0.2f), camera.position);

            // With the menu open, zoom input is ignored.
            Type("key Escape");
            Frames(1);
            Type("Zoom 1");
            Frames(1);
            Near(start + new Vector3(0, 0, 0.2f), camera.position);
        }

        [Fact]
        public void FallingOffTheMapRespawns()
        {
            var player = Host();
            // Moving along the sign of the player's own x heads away from the centre until the
            // player drops off the edge.
            Type(Heading(player.transform.position.x, 0));
            Seconds(7.5f);
            Type("Move 0 0");
            Seconds(0.5f);
            Assert.True(player.transform.position.y < -0.5f);
            // Within 3 seconds of stopping, the player is back on a spawn point and alive.
            Seconds(2.5f);
            Assert.True(AtSpawnPoint(player));
            Assert.False(player.GetComponent<PlayerLife>().IsDead);
        }

        [Fact]
        public void MusicIsSetToTheServerClock()
        {
            var music = Find<SyncedAudio>("Music").m_AudioSource;
            // Ten seconds pass first, so a music position not taken from the server clock would
            // fail the 0.05 s check.
            Seconds(10);
            Host();
            Assert.True(music.isPlaying);
            Assert.Equal(NetworkManager.Singleton.ServerTime.TimeAsFloat, music.time, 0.05f);
        }

        [Fact]
        public void SuicideKillsDropsScrapAndRespawns()
        {
            var player = Host();
            var life = player.GetComponent<PlayerLife>();
            var spot = player.transform.position;
            // Within 3 frames the player is dead, with a death effect and a scrap at the spot
            // where it died.
            Type("Suicide");
            Frames(3);
            Assert.True(life.IsDead);
            Assert.Contains(Engine.Live<PlayerDeathEffects>(), fx => fx.transform.position == spot);
            Assert.Contains(Scrap.All, scrap => scrap.transform.position == spot);
            Assert.Equal(1u, player.m_Deaths.Value);

            // Respawn comes between 4.5 and 5.1 seconds after death, and the death effects are
            // gone a second after that.
            Seconds(4.5f);
            Assert.True(life.IsDead);
            Seconds(0.6f);
            Assert.False(life.IsDead);
            Assert.True(AtSpawnPoint(player));
            Seconds(1);
            Assert.Empty(Engine.Live<PlayerDeathEffects>());
        }
    }
}
