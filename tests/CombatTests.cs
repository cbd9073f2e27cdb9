/*
 * Drives the game through each player's own input and checks what combat leaves behind. In
 * CombatSceneTest, Look gives one frame of look input and Face measures how far that input turns a
 * body before turning it to a point. Walk alternates Face with short forward runs, Shoot faces a
 * target and presses fire, and Dies, Stage and AtSpawnPoint read the results back. CombatTests
 * uses these helpers to check a kill and respawn, the scoreboard's order, a round's win and reset,
 * the alertness music and vignette, and the dev console's get and set.
 */
using System.Linq;
using torvavan.headshot.Example;
using torvavan.headshot.Game;
using torvavan.headshot.Player;
using torvavan.headshot.Player.Alertness;
using torvavan.headshot.Player.Boosting;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using Xunit;

namespace torvavan.headshot.Tests
{
    /// <summary>Aiming, walking and shooting with the players' own input.</summary>
    public abstract class CombatSceneTest : SceneTest
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so every test in both classes starts with a
        /// head speed multiplier of 4.
        /// </summary>
        protected CombatSceneTest() => GameConfigManager.instance.m_HeadSpeedMultiplier = 4;

        /// <summary>
        /// Maps any angle into [−180, 180): 190 gives 190 − 360·⌊370/360⌋ = −170, and 180 gives
        /// −180.
        /// </summary>
        static float Wrap(float angle) => angle - 360 * Mathf.Floor((angle + 180) / 360);

        /// <summary>
        /// Gives the degrees the body must turn, in the ground plane, to face the point; Atan2(x,
        /// z) measures from +z toward +x, the way eulerAngles.y grows. A point along +x gives 90
        /// for a body at yaw 0 and −10 at yaw 100.
        /// </summary>
        static float Yaw(PlayerData player, Vector3 point)
        {
            var to = point - player.transform.position;
            return Wrap(Mathf.Atan2(to.x, to.z) * Mathf.Rad2Deg - player.transform.eulerAngles.y);
        }

        protected static void Look(PlayerData player, float x, float y = 0)
        {
            Press(player, "Look", new Vector2(x, y));
            Frames(1);
            Press(player, "Look", Vector2.zero);
            Frames(1);
        }

        /// <summary>Turns the body toward a point, first measuring how far one unit of look turns it.</summary>
        protected static void Face(PlayerData player, Vector3 point)
        {
            var before = Yaw(player, point);
            Look(player, 10);
            // Example: the point is 90° off before and 80° off after Look(10), so 10 units turned
            // 10° and the second look is 80·10/10 = 80 units. Wrap keeps the measured turn right
            // across ±180, and the step assumes the turn is proportional to the input.
            Look(player, Yaw(player, point) * 10 / Wrap(before - Yaw(player, point)));
        }

        protected static float Distance(Component a, Vector3 b)
        {
            var to = a.transform.position - b;
            return new Vector2(to.x, to.z).magnitude;
        }

        /// <summary>Walks toward a point, stopping now and then to face it again (others may be in the way).</summary>
        protected static void Walk(PlayerData player, Vector3 point, float stopAt = 0.3f)
        {
            // At most 60 legs of at most 30 frames, 1800 frames in all. The walk ends once within
            // stopAt in x and z and gives up without notice otherwise.
            for (var leg = 0; leg < 60 && Distance(player, point) > stopAt; leg++)
            {
                Face(player, point);
                Press(player, "Move", new Vector2(0, 1));
                for (var i = 0; i < 30 && Distance(player, point) > stopAt; i++) Frames(1);
                Press(player, "Move", Vector2.zero);
                Frames(1);
            }
        }

        protected static void Shoot(PlayerData shooter, PlayerData target)
        {
            Face(shooter, target.transform.position);
            Press(shooter, "Shoot", 1f);
        }

        /// <summary>Steps until the player dies or the time runs out; returns whether they died.</summary>
        protected static bool Dies(PlayerData player, float seconds = 3)
        {
            var life = player.GetComponent<PlayerLife>();
            // Counts 60 frames a second, so the default of 3 s is 180 frames. It returns at the
            // first frame the player is dead, so only a false result costs the whole wait.
            for (var i = 0; i < seconds * 60 && !life.IsDead; i++) Frames(1);
            return life.IsDead;
        }

        protected static BoostStage Stage(PlayerData player) => player.GetComponent<Booster>().m_ActiveStage;

        /// <summary>
        /// Unlike Distance, this is full 3D distance, so a player far below a point is not on it.
        /// </summary>
        protected static bool AtSpawnPoint(PlayerData player) =>
            Scene.SpawnPoints.Any(point => Vector3.Distance(point, player.transform.position) < 0.5f);
    }

    public class CombatTests : CombatSceneTest
    {
        [Fact]
        public void AKillLeavesEffectsScrapAndACorpseCameraThenRespawnsAtASpawnPointOneStageDown()
        {
            var a = Host();
            var b = Join();
            Walk(a, Scrap.All.Single().transform.position);
            var stages = a.GetComponent<Booster>().m_Stages;
            Assert.Same(stages[1], Stage(a));

            // The target walks at a slow head along x. Each frame before launch moves the phase of
            // the gap between the heads by one flight; the shot leaves when the target's own step,
            // not the head's flight, will close the last of it.
            Walk(b, new Vector3(Mathf.Sign(b.transform.position.x) * 6, 0, a.transform.position.z));
            Face(b, a.transform.position);
            Face(a, b.transform.position);
            // Heads are slowed to a quarter so a head's flight per frame can fall below a's
            // walking step. The flight computed below uses the same 0.25 and must change with it.
            GameConfigManager.instance.m_HeadSpeedMultiplier = 0.25f;
            float Gap() => Mathf.Abs(b.transform.position.x - a.transform.position.x) - 0.6f;
            Press(a, "Move", new Vector2(0, 1));
            Frames(1);
            var before = Gap();
            Frames(1);
            var step = before - Gap();
            var flight = b.GetComponentInChildren<ShootControls>().m_ShootSpeed * 0.25f * FrameTime;
            bool StepClosesTheGap()
            {
                // phase is what is left after whole frames of closing by step + flight together,
                // and the window is non-empty only while flight is below three quarters of step.
                // Example: step 0.1 and flight 0.02 give a period of 0.12 and a window from 0.0325
                // to 0.0875. A gap of 1.0 leaves 0.04, so b fires.
                var phase = Gap() % (step + flight);
                return phase >= flight + step / 8 && phase <= step - step / 8;
            }
            while (!StepClosesTheGap()) Frames(1);
            Press(b, "Shoot", 1f);
            Assert.True(Dies(a));
            // spot is a's position raised by 200. The effects and the scrap are compared with it
            // in x and z only, while the camera must come within 10 of it in 3D.
            var spot = a.transform.position + 200 * Vector3.up;
            Press(a, "Move", Vector2.zero);
            Frames(2);
            Assert.Equal(-200, a.transform.position.y, 1);
            Assert.True(Distance(Engine.Live<PlayerDeathEffects>().Single(), spot) < 0.5f);
            Assert.True(Distance(Scrap.All.Single(), spot) < 0.5f);
            Assert.True(Vector3.Distance(Camera.main.transform.position, spot) < 10);

            // After 5 s, a is back one boost stage lower than before the kill, with the camera on
            // it again.
            Seconds(5);
            Assert.False(a.GetComponent<PlayerLife>().IsDead);
            Assert.True(AtSpawnPoint(a));
            Assert.Same(stages[0], Stage(a));
            Assert.True(Vector3.Distance(Camera.main.transform.position, a.transform.position) < 10);
        }

        [Fact]
        public void HoldingTheScoreboardShowsPlayersByKillsThenDeaths()
        {
            var a = Host();
            var b = Join();
            var c = Join();
            Shoot(b, a);
            Assert.True(Dies(a));

            Type("Scoreboard 1");
            Frames(2);
            Assert.Contains("[Scoreboard]", Program.Show());
            var rows = Engine.Live<ScoreboardItem>().Select(row => $"{row.m_Name.text} {row.m_Kills.text} {row.m_Deaths.text}");
            // Rows run by kills, most first, then by deaths, fewest first: b leads with its kill,
            // and c comes before a on deaths.
            Assert.Equal(new[] { $"{b.m_PlayerName.Value} 1 0", $"{c.m_PlayerName.Value} 0 0", $"{a.m_PlayerName.Value} 0 1" }, rows);

            Type("Scoreboard 0");
            Frames(1);
            Assert.DoesNotContain("[Scoreboard]", Program.Show());
        }

        [Fact]
        public void TheKillTargetShowsTheWinnerThenTheNextRoundStartsAfresh()
        {
            RoundManager.instance.m_KillsToWin = 1;
            RoundManager.instance.m_RoundEndDuration = 2;
            var a = Host();
            var b = Join();
            Walk(b, Scrap.All.Single().transform.position);
            Assert.NotSame(b.GetComponent<Booster>().m_Stages[0], Stage(b));

            Shoot(b, a);
            Assert.True(Dies(a));
            Frames(2);
            Assert.Contains($"Winner: {b.m_PlayerName.Value} {b.m_Colour.Value}", Program.Show());
            Assert.Equal(b.m_Colour.Value, Find<WinDialog>("WinDialog").m_Swatch.color);
            Assert.True(Vector3.Distance(Camera.main.transform.position, b.transform.position) < 10);

            // The 2 s round end and a few frames more; then every score is zero, no scrap remains,
            // and b is back on a spawn point at stage 0.
            Seconds(2);
            Frames(4);
            Assert.DoesNotContain("Winner", Program.Show());
            Assert.All(new[] { a, b }, player => Assert.Equal((0u, 0u), (player.m_Kills.Value, player.m_Deaths.Value)));
            Assert.Empty(Scrap.All);
            Assert.True(AtSpawnPoint(b));
            Assert.Same(b.GetComponent<Booster>().m_Stages[0], Stage(b));
            // About 5 s after a's death in all, the wait after which the first test found a
            // respawned.
            Seconds(3);
            Assert.True(AtSpawnPoint(a));
            Assert.False(a.GetComponent<PlayerLife>().IsDead);
        }

        [Fact]
        public void ANearbyOpponentRaisesAlertnessAndTheQuietZoneMutesItsMusic()
        {
            var a = Host();
            var b = Join();
            var layers = Find<AlertAudio>("AlertAudio").m_AudioSources.Select(layer => layer.m_Source).ToArray();
            var vignette = (Vignette)Find<AlertVisual>("AlertVisual").m_Volume.sharedProfile.components.Single();
            Frames(8);
            Assert.All(layers, layer => Assert.Equal(0, layer.volume));
            Assert.DoesNotContain("[Alert", Program.Show());

            Walk(b, a.transform.position, 3);
            Frames(80);
            Assert.True(Alertness.instance.m_Alertness.Value > 0.5f);
            Assert.All(layers, layer => Assert.True(layer.volume > 0));
            Assert.Contains("[Alert2]", Program.Show());
            Assert.Equal(0.5f, vignette.intensity.value, 3);

            var quietZone = Find<StopAlertnessAudioWhileInTrigger>("QuietZone").transform.position;
            // Both players move into the quiet zone. The tag still shows [Alert2], but every layer
            // is silent again, so the zone mutes the music without hiding the alert.
            Walk(a, quietZone);
            Walk(b, a.transform.position, 3);
            Frames(80);
            Assert.Contains("[Alert2]", Program.Show());
            Assert.All(layers, layer => Assert.Equal(0, layer.volume));
        }

        [Fact]
        public void TheDevConsoleNamesThePlayerAndLoggedInGetsAndSetsTheMultipliers()
        {
            var a = Host();
            Type("Console 1");
            Assert.DoesNotContain("[DevConsole]", Program.Show());
            Type("Console 0");
            Assert.Contains("[DevConsole]", Program.Show());

            Type("submit Console name");
            Type("submit Console login pass1");
            // Each pair adds four log lines: the set echo, ok, the get echo and the value. The
            // first eight lines are name, login and the speed pair, and the last is jump's value,
            // 5.
            foreach (var (property, value) in new[] { ("speed", 2), ("headspeed", 3), ("gravity", 4), ("jump", 5) })
            {
                Type($"submit Console set {property} {value}");
                Type($"submit Console get {property}");
            }
            Frames(2);
            var config = GameConfigManager.instance;
            Assert.Equal((2f, 3f, 4f, 5f),
                (config.m_PlayerSpeedMultiplier, config.m_HeadSpeedMultiplier, config.m_GravityMultiplier, config.m_JumpMultiplier));
            Assert.Equal(new[] { "name", $"{a.m_PlayerName.Value}", "login ***", "success", "set speed 2", "ok", "get speed", "2" },
                Engine.Live<DevConsoleOutputLog>().Take(8).Select(line => line.m_Text.text));
            Assert.Equal("5", Engine.Live<DevConsoleOutputLog>().Last().m_Text.text);

            Type("Console 0");
            Assert.DoesNotContain("[DevConsole]", Program.Show());
        }
    }
}
