/*
 * Checks the numeric rules that play rests on, through a hosted player: how movement modifiers
 * multiply and expire, how the booster burns and recharges, stage stepping, the bunny-hop timing
 * window, the block counter, fart cooldowns and zoom limits. Movement figures rest on a base walk
 * of 5 units a second, so 1 s at a multiplier of 1.5 covers 7.5 units and 0.5 s unmodified covers
 * 2.5. Tests type commands, advance frames or seconds, then read component fields directly.
 */
using System.Linq;
using torvavan.headshot.Player;
using torvavan.headshot.Player.Boosting;
using torvavan.headshot.Player.Farts;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace torvavan.headshot.Tests
{
    /// <summary>The rules the play jobs rest on: modifiers, booster, bunny hop, blocking, farts, zoom.</summary>
    public class PlayRulesTests : SceneTest
    {
        [Fact]
        public void ModifiersCompoundAndExpire()
        {
            var player = Host();
            var modifiers = player.GetComponent<PlayerModifiers>();
            var network = NetworkManager.Singleton;
            var lasting = new PlayerModifiers.Modifier { m_MovementModifier = 1.5f };
            // A duration of 0 lasts until the next frame and a duration of 1 lasts one second.
            // Before any frame all four multiply: 0.5 × 0.5 × 1.5 × 2 = 0.75.
            modifiers.AddModifier(new PlayerModifiers.TemporaryModifier(network, 0) { m_MovementModifier = 0.5f });
            modifiers.AddModifier(new PlayerModifiers.TemporaryModifier(network, 0) { m_MovementModifier = 0.5f });
            modifiers.AddModifier(lasting);
            modifiers.AddModifier(new PlayerModifiers.TemporaryModifier(network, 1) { m_MovementModifier = 2 });
            Assert.Equal(0.75f, modifiers.m_MovementMultiplier, 4);
            Frames(1);
            // After one frame the zero-length modifiers are gone, leaving 1.5 × 2 = 3.
            Assert.Equal(3, modifiers.m_MovementMultiplier, 4);
            Seconds(1);
            // After a second the timed 2 expires, leaving only the lasting 1.5.
            Assert.Equal(1.5f, modifiers.m_MovementMultiplier, 4);

            var start = player.transform.position.z;
            Type("Move 0 1");
            Seconds(1);
            Assert.Equal(start + 7.5f, player.transform.position.z, 2);
            // A modifier without a duration leaves only when destroyed, after which the multiplier
            // is back to 1.
            lasting.Destroy();
            Frames(1);
            Assert.Equal(1, modifiers.m_MovementMultiplier);
        }

        [Fact]
        public void BoostBurnsOnlyWhileShotAndForcesARechargeAtZero()
        {
            var booster = Host().GetComponent<Booster>();
            // Boost does nothing while the head is still attached.
            Type("Boost 1");
            Frames(1);
            Assert.False(booster.m_IsBoosting);

            Type("Shoot 1");
            Type("Boost 1");
            // From a full meter, one second of boosting leaves about 0.1. The meter therefore
            // burns about 0.9 a second and runs dry after about 1.11 s.
            Seconds(1);
            var meter = Find<Slider>("Boost");
            Assert.True(booster.m_IsBoosting);
            Assert.Equal(0.1f, meter.value, 0.02f);
            Seconds(0.2f);
            Assert.False(booster.m_IsBoosting);
            // Boost stays off while the key is still held after the meter ran dry, and the meter
            // climbs back to about 0.1 in that second.
            Seconds(1);
            Assert.False(booster.m_IsBoosting);
            Assert.Equal(0.1f, meter.value, 0.02f);
            // A fresh press starts boosting again on the partial charge.
            Type("Boost 1");
            Frames(1);
            Assert.True(booster.m_IsBoosting);
        }

        [Fact]
        public void UpgradeStopsAtTheLastStageDowngradeStepsOrResets()
        {
            var booster = Host().GetComponent<Booster>();
            bool[] Shown() => booster.m_Stages.Select(stage => stage.gameObject.activeSelf).ToArray();
            // Three upgrades on three stages stop at the last one, and only the active stage's
            // object is shown.
            booster.Upgrade();
            booster.Upgrade();
            booster.Upgrade();
            Assert.Same(booster.m_Stages[2], booster.m_ActiveStage);
            Assert.Equal(new[] { false, false, true }, Shown());
            booster.Downgrade();
            Assert.Same(booster.m_Stages[1], booster.m_ActiveStage);
            Assert.Equal(new[] { false, true, false }, Shown());
            booster.Upgrade();
            // A full downgrade returns to the first stage, and a further downgrade at the first
            // stage stays there.
            booster.Downgrade(full: true);
            Assert.Same(booster.m_Stages[0], booster.m_ActiveStage);
            Assert.Equal(new[] { true, false, false }, Shown());
            booster.Downgrade();
            Assert.Same(booster.m_Stages[0], booster.m_ActiveStage);
        }

        [Fact]
        public void OnlyAJumpJustAfterLandingGivesTheBunnyHopBoost()
        {
            var player = Host();
            var feet = player.GetComponentInChildren<IsOnGround>();
            var modifiers = player.GetComponent<PlayerModifiers>();
            // Jumps and waits 10 frames to leave the ground, then up to 200 frames for a landing.
            // It then waits the given frames, jumps again and returns how many bunny-hop modifiers
            // the player holds.
            int HopAfterLanding(int frames)
            {
                Type("Jump");
                Frames(10);
                for (var i = 0; i < 200 && !feet.m_IsOnFloor; i++) Frames(1);
                Frames(frames);
                Type("Jump");
                Frames(5);
                return modifiers.GetModifiers<IsOnGround.BhopModifier>().Count();
            }

            // A jump on the landing frame gives no boost, and neither does one 30 frames later. A
            // jump 6 frames after landing does, raising movement by 5 percent.
            Assert.Equal(0, HopAfterLanding(0));
            Assert.Equal(0, HopAfterLanding(30));
            Assert.Equal(1, HopAfterLanding(6));
            Assert.Equal(1.05f, modifiers.m_MovementMultiplier, 4);
        }

        [Fact]
        public void BlockingCountsEachBlockerAndNeverBelowZero()
        {
            var player = Host();
            var controls = player.GetComponent<PlayerControls>();
            var start = player.transform.position;
            // Blocks are counted: two blocks and one unblock leave the player blocked, so Move has
            // no effect.
            controls.SetBlocked(true);
            controls.SetBlocked(true);
            controls.SetBlocked(false);
            Type("Move 0 1");
            Seconds(0.5f);
            Assert.True(controls.IsBlocked());
            Assert.Equal(start, player.transform.position);

            // The second unblock frees the player, who then walks 2.5 units in 0.5 s.
            controls.SetBlocked(false);
            Seconds(0.5f);
            Assert.False(controls.IsBlocked());
            Assert.Equal(start.z + 2.5f, player.transform.position.z, 2);
            // An unblock with nothing blocked is ignored, so the next block takes effect at once.
            controls.SetBlocked(false);
            controls.SetBlocked(true);
            Assert.True(controls.IsBlocked());
        }

        [Fact]
        public void FartsComeFromStandingStillAndTheKeyOncePerCooldownUnlessBlocked()
        {
            var player = Host();
            int Clouds() => Engine.Live<Fart>().Count();
            // Standing still for just over 15 seconds drops one cloud at the player's position.
            Seconds(15.1f);
            Assert.Equal(player.transform.position, Engine.Live<Fart>().Single().transform.position);

            // Two presses in the same frame make only one cloud.
            Type("Fart");
            Type("Fart");
            Frames(1);
            Assert.Equal(2, Clouds());
            // While the head is shot, Fart makes no cloud even after 1.1 s, although the later
            // press shows that 1.1 s is past the cooldown.
            Type("Shoot 1");
            Seconds(1.1f);
            Type("Fart");
            Frames(1);
            Assert.Equal(2, Clouds());
            Type("Shoot 0");
            Seconds(1.1f);
            Type("Fart");
            Frames(1);
            Assert.Equal(3, Clouds());
            // The farter's own movement is not slowed by its clouds.
            Assert.Equal(1, player.GetComponent<PlayerModifiers>().m_MovementMultiplier);
        }

        [Fact]
        public void ZoomStaysWithinItsBounds()
        {
            Host();
            var mount = Find<CameraZoom>("CameraMount").transform;
            // One zoom step moves the mount 0.2 units, so 100 steps in either direction reach the
            // limits at -20 and -2.
            for (var i = 0; i < 100; i++) Type("Zoom 1");
            Assert.Equal(-20, mount.localPosition.z, 4);
            for (var i = 0; i < 100; i++) Type("Zoom -1");
            Assert.Equal(-2, mount.localPosition.z, 4);
        }
    }
}
