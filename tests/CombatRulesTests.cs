/*
 * Checks combat and dev-console rules on a hosted game with joined players. Each test starts
 * players with Host and Join, then aims and fires them through the CombatSceneTest helpers. It
 * steps time with Frames or Seconds and then reads state directly: IsDead, the kill and death
 * counts, RoundManager's round-end flag and the live CameraFocus objects. Console types commands
 * into the open console and returns only the lines they added, so the console tests compare exact
 * transcripts.
 */
using System;
using System.Linq;
using torvavan.headshot.Game;
using torvavan.headshot.Player;
using Unity.Netcode;
using UnityEngine;
using Xunit;

namespace torvavan.headshot.Tests
{
    public class CombatRulesTests : CombatSceneTest
    {
        /// <summary>
        /// b faces a before a fires, so b's shot one frame later flies back along the same line;
        /// the earlier launch must win, and a is credited one kill and no death.
        /// </summary>
        [Fact]
        public void HeadOnTheHeadLaunchedFirstSurvives()
        {
            var a = Host();
            var b = Join();
            Face(b, a.transform.position);
            Shoot(a, b);
            Frames(1);
            Press(b, "Shoot", 1f);
            Assert.True(Dies(b));
            Frames(30);
            Assert.False(a.GetComponent<PlayerLife>().IsDead);
            Assert.Equal((1u, 0u), (a.m_Kills.Value, a.m_Deaths.Value));
        }

        [Fact]
        public void ABodyHitKillsEvenWhenTheVictimLaunchedFirst()
        {
            var a = Host();
            var b = Join();
            // 2b − a is a's position mirrored through b, so b turns its back and fires away from a
            // before a shoots.
            Face(b, 2 * b.transform.position - a.transform.position);
            Press(b, "Shoot", 1f);
            Face(a, b.transform.position);
            Look(a, 0, -30);
            Press(a, "Shoot", 1f);
            Assert.True(Dies(b));
            Assert.True(b.transform.position.y < -100);
        }

        [Fact]
        public void AHeadCannotKillAgainWithinItsCooldown()
        {
            var a = Host();
            var b = Join();
            var c = Join();
            // The first shot at c is watched for 180 frames, which is 3 s at the 60 frames a
            // second Dies counts. The retry comes 10 frames later and is watched for another 180,
            // so the cooldown of 4 must run out inside that second window.
            a.GetComponentInChildren<ShootControls>().m_KillCooldown = 4;
            Shoot(a, b);
            Assert.True(Dies(b));
            Press(a, "Shoot", 0f);
            Frames(10);

            Shoot(a, c);
            Assert.False(Dies(c));
            Press(a, "Shoot", 0f);
            Frames(10);
            Shoot(a, c);
            Assert.True(Dies(c));
        }

        [Fact]
        public void TheDeadNeverRespawnWhereALivingPlayerStands()
        {
            var players = new[] { Host(), Join(), Join(), Join() };
            Assert.Equal(4, players.Select(p => p.transform.position).Distinct().Count());
            Assert.All(players, p => Assert.True(AtSpawnPoint(p)));

            // Three living players stand on three of the four points; only the last one is right.
            for (var death = 0; death < 8; death++)
            {
                Press(players[0], "Suicide", 1f);
                Assert.True(Dies(players[0], 0.5f));
                // 5.5 s leaves a margin over the 5 s after which CombatTests finds a killed player
                // back.
                Seconds(5.5f);
                Assert.False(players[0].GetComponent<PlayerLife>().IsDead);
                Assert.True(AtSpawnPoint(players[0]));
                Assert.All(players.Skip(1), p => Assert.True(Distance(p, players[0].transform.position) > 1));
            }
        }

        [Fact]
        public void AKillDuringTheRoundEndDoesNotRestartTheNextRoundEarly()
        {
            RoundManager.instance.m_KillsToWin = 1;
            RoundManager.instance.m_RoundEndDuration = 2;
            var a = Host();
            var b = Join();
            var c = Join();
            Shoot(b, a);
            Assert.True(Dies(a));
            Seconds(1);
            Press(b, "Suicide", 1f); // a suicide counts a kill for the winner too
            // 1 + 1.2 = 2.2 s after a's death, past the 2 s round end, so the new round has begun
            // and c stands on a spawn point.
            Seconds(1.2f);
            Assert.False(RoundManager.instance.m_IsRoundEnd.Value);
            Assert.True(AtSpawnPoint(c));
            // This ends about 3.6 s after a's death. Had the suicide at 1 s started a round end of
            // its own, its restart near 3 s would have put c back on a spawn point.
            Press(c, "Move", new Vector2(0, 1));
            Seconds(0.4f);
            Press(c, "Move", Vector2.zero);
            Seconds(1);
            Assert.False(AtSpawnPoint(c));
        }

        [Fact]
        public void AWinnerWhoLeavesAtTheRoundEndLeavesNoCameraFocusBehind()
        {
            RoundManager.instance.m_KillsToWin = 1;
            Host();
            var b = Join();
            // With a kill target of 1, b's suicide ends the round with b as the winner, as the
            // test's name has it, and b leaves while the round end still runs.
            Press(b, "Suicide", 1f);
            NetworkManager.Singleton.DisconnectClient(b.OwnerClientId);
            Frames(2);
            Assert.True(RoundManager.instance.m_IsRoundEnd.Value);
            Assert.Empty(Engine.Live<CameraFocus>());
        }

        /// <summary>
        /// Example: before login, "get speed" comes back as "!get speed", the echoed command alone
        /// in the error colour, with no answer line.
        /// </summary>
        static string[] Console(params string[] lines)
        {
            var before = Engine.Live<DevConsoleOutputLog>().Count();
            foreach (var line in lines) Type("submit Console " + line);
            Frames(2);
            return Engine.Live<DevConsoleOutputLog>().Skip(before)
                .Select(line => line.m_Text.color == DevConsoleOutputLog.ErrorColour ? "!" + line.m_Text.text : line.m_Text.text)
                .ToArray();
        }

        [Fact]
        public void BeforeLoginGetAndSetAreUnknownCommandsAndAWrongPasswordFails()
        {
            Host();
            Type("Console 0");
            // Login echoes the password as ***, and a wrong one answers "!fail"; the refused set
            // leaves the multiplier at 1.
            Assert.Equal(new[] { "!get speed", "!set speed 3", "!hello", "login ***", "!fail", "!get speed" },
                Console("get speed", "set speed 3", "hello", "login pass2", "get speed"));
            Assert.Equal(1, GameConfigManager.instance.m_PlayerSpeedMultiplier);
        }

        [Fact]
        public void TheAdminPasswordFromTheEnvironmentReplacesTheDefault()
        {
            Host();
            Type("Console 0");
            // The variable is set after Host, so the test expects it to apply to a later login;
            // pass1, which logs in elsewhere, now fails.
            Environment.SetEnvironmentVariable("HEADSHOT_ADMIN_PASS", "hunter2");
            try
            {
                Assert.Equal(new[] { "login ***", "!fail", "login ***", "success" }, Console("login pass1", "login hunter2"));
            }
            finally
            {
                Environment.SetEnvironmentVariable("HEADSHOT_ADMIN_PASS", null);
            }
        }

        [Fact]
        public void LoggedInMalformedGetsAndSetsAnswerFailOrUnknown()
        {
            Host();
            Type("Console 0");
            Console("login pass1");
            // A missing argument answers fail, while a value that is not a number or a property
            // that is not known answers unknown. The 4 set by the CombatSceneTest constructor
            // stays.
            Assert.Equal(new[] { "get", "!fail", "set speed", "!fail", "set headspeed fast", "!unknown", "get bogus", "!unknown", "set bogus 2", "!unknown" },
                Console("get", "set speed", "set headspeed fast", "get bogus", "set bogus 2"));
            Assert.Equal(4, GameConfigManager.instance.m_HeadSpeedMultiplier);
        }
    }
}
