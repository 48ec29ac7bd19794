// The enemy phase, the waves, the kills' experience and the level's end, played through the Core scene.
using System;
using System.Collections.Generic;
using System.Linq;
using Client.Gameplay.Combat;
using GlassDefender.Example;
using MoreMountains.Feedbacks;
using RalriLio.Battle.Turns;
using RalriLio.Game.Configuration;
using UnityEngine;
using Xunit;

namespace GlassDefender.Tests
{
    /// <summary>
    /// Each test loads the Core scene afresh and plays it through shell commands. The HUD reads
    /// "T&lt;turn&gt; &lt;phase&gt; · HP&lt;health&gt; E&lt;enemies&gt; K&lt;kills&gt;" until the
    /// level ends.
    /// </summary>
    public class EnemyPhaseTests
    {
        /// <summary>
        /// Enemies never come nearer the origin than this, because each move is clamped to it.
        /// </summary>
        private const float Range = 0.6f;
        /// <summary>
        /// The distance an enemy covers in one enemy phase.
        /// </summary>
        private const float Step = 1f;

        [Fact]
        public void EnemyPhaseMovesEveryEnemyTowardsTheTurret_AndThoseInRangeTakeItsHealth()
        {
            (CoreScene scene, CommandShell shell) = Start();
            Enemy first = Assert.Single(scene.Enemies);
            // After 0.2 seconds the enemy's animation shows its second frame.
            shell.Execute("wait 0.2");
            Assert.Same(scene.Configuration.Enemy.AnimationFrames[1], first.GetComponent<SpriteRenderer>().sprite);
            // Turns the aim 90 degrees off the enemies, so no shot hits and the kills stay at
            // zero.
            shell.Execute("aim 90");
            var feedback = scene.Player.GetComponent<MMF_Player>();

            int attacks = 0;
            for (int turn = 1; turn <= 4; turn++)
            {
                Dictionary<Enemy, float> before = scene.Enemies.ToDictionary(e => e, Distance);
                float health = scene.Health.CurrentHealth;
                // Enemies within one step of the stopping range reach the turret this turn, and
                // the 0.0001 absorbs float error. For example, an enemy at 1.6 counts, since 1.6 -
                // 0.6 = 1.
                int inReach = before.Values.Count(d => d - Range <= Step + 0.0001f);
                shell.Execute("end");

                foreach (KeyValuePair<Enemy, float> enemy in before)
                {
                    // Each enemy closes by one step, clamped at the range: from 3 it ends at 2,
                    // and from 1.2 it ends at 0.6.
                    Assert.Equal(Mathf.Max(Range, enemy.Value - Step), Distance(enemy.Key), 3);
                }

                attacks += inReach;
                // Each enemy in reach takes exactly one health.
                Assert.Equal(health - inReach, scene.Health.CurrentHealth);
                // The turret's feedback plays once per attack, so its count is the running total.
                Assert.Equal(attacks, feedback.PlayCount);
            }

            Assert.Equal(1, attacks);
            // Over four turns only one attack landed: health went from 10 to 9, five enemies are
            // alive, and there are no kills.
            Assert.Equal("T5 PREP · HP9 E5 K0", scene.Hud.text);
        }

        // The default level survives all its waves (all five killed); the second ends at its third kill, enemies left.
        // Before each END TURN the turret turns by the aim's degrees (0: not at all).
        [Theory]
        [InlineData(null, new[] { 0, 0, 180, 0, 0, 0, 180, 0 }, "VICTORY · T8 · K5", 0)]
        [InlineData("level.2", new[] { 0, 0, 0, 0 }, "VICTORY · T4 · K3", 3)]
        public void PlayingALevelToItsEnd_IsAVictory_AndTheTurnsStop(string level, int[] aims, string result, int left)
        {
            (CoreScene scene, CommandShell shell) = Start(level);
            foreach (int aim in aims)
            {
                // The level must still be running before each END TURN, so the last one is what
                // ends it.
                Assert.False(scene.Session.Level.IsFinished);
                if (aim != 0)
                {
                    shell.Execute($"aim {aim}");
                }

                shell.Execute("end");
            }

            Assert.Equal(result, scene.Hud.text);
            Assert.Equal(left, scene.Enemies.Length);
            AssertTurnsStopped(scene, shell);
        }

        [Fact]
        public void LettingTheEnemiesHitTheTurret_IsADefeat_AndTheTurnsStop()
        {
            (CoreScene scene, CommandShell shell) = Start();
            shell.Execute("aim 90");
            for (int turn = 1; turn <= 7; turn++)
            {
                // The HUD turn advances by one per END TURN until the defeat.
                Assert.StartsWith($"T{turn} PREP", scene.Hud.text);
                shell.Execute("end");
            }

            Assert.Equal("DEFEAT · T7 · K0", scene.Hud.text);
            Assert.Equal(0f, scene.Health.CurrentHealth);
            // The scene's health component and the session's player must agree.
            Assert.Equal(0f, scene.Session.Player.CurrentHealth);
            AssertTurnsStopped(scene, shell);
        }

        // The West spawner's first wave (turn 2): after the actions it waits on its cell for the next turn; before
        // them it moves at once. Without a wave on load, turn 1's wave comes in the first enemy phase.
        [Theory]
        [InlineData(LevelEnemySpawnTiming.AfterActions, true, 1, 2, -4f)]
        [InlineData(LevelEnemySpawnTiming.BeforeActions, true, 1, 3, -3f)]
        [InlineData(LevelEnemySpawnTiming.AfterActions, false, 0, 3, -4f)]
        [InlineData(LevelEnemySpawnTiming.BeforeActions, false, 0, 3, -3f)]
        public void WavesAppearAtTheirTurnAndSpawner_BeforeOrAfterTheActions(
            LevelEnemySpawnTiming timing, bool waveOnLoad, int atStart, int westTurn, float westX)
        {
            (CoreScene scene, CommandShell shell) = Start(tune: s =>
            {
                // These are private serialized fields, set by name. Start's RESTART reloads the
                // level so they take effect.
                CoreScene.Set(s.Configuration.DefaultLevel.Rules.EnemyPhase, "_spawnTiming", timing);
                CoreScene.Set(s.Configuration.DefaultLevel.Rules.EnemyPhase, "_spawnFirstWaveOnLoad", waveOnLoad);
            });
            shell.Execute("aim 90");
            Assert.Equal($"T1 PREP · HP10 E{atStart} K0", scene.Hud.text);

            Enemy west = null;
            // The loop is bounded at turn 5, so a spawner that never appears fails the assert
            // instead of looping forever.
            while (west == null && scene.Turns.TurnNumber < 5)
            {
                shell.Execute("end");
                Assert.EndsWith($"E{scene.Enemies.Length} K0", scene.Hud.text);
                // The West spawner's enemy is the only one with a negative x.
                west = scene.Enemies.FirstOrDefault(e => e.transform.position.x < 0f);
            }

            Assert.Equal(westTurn, scene.Turns.TurnNumber);
            // Waiting on its cell, the enemy stays at x -4. Moving before the actions, it has
            // already taken one step, to -3.
            Assert.Equal(new Vector3(westX, 0f, 0f), west.transform.position);
        }

        // An enemy that reaches the turret in one move: staying, it attacks every turn until the turret falls;
        // despawning, it leaves after one attack (no kill, no experience) and the waves are survived.
        [Theory]
        [InlineData(EnemyBaseContactBehavior.RemainAndAttack, "T2 PREP · HP9 E2 K0", 0, "DEFEAT · T4 · K0")]
        [InlineData(EnemyBaseContactBehavior.DespawnAfterAttack, "T2 PREP · HP9 E1 K0", 1, "VICTORY · T4 · K0")]
        public void AfterItsAttack_AnEnemyStaysOrLeaves_ByItsBaseContactBehaviour(
            EnemyBaseContactBehavior behavior, string afterFirst, int reached, string result)
        {
            (CoreScene scene, CommandShell shell) = Start(tune: s =>
            {
                // Four units per phase reaches the turret in one move.
                CoreScene.Set(s.Configuration.Enemy.Stats, "_movementDistancePerPhase", 4f);
                CoreScene.Set(s.Configuration.Enemy.Stats, "_baseContactBehavior", behavior);
            });
            shell.Execute("aim 90");
            shell.Execute("end");
            Assert.Equal(afterFirst, scene.Hud.text);
            // An enemy counts as reached only once it despawns; one that stays is not counted.
            Assert.Equal(reached, scene.Session.Level.ReachedBaseEnemyCount);

            // The loop is bounded at turn 8 in case the level never finishes.
            while (!scene.Session.Level.IsFinished && scene.Turns.TurnNumber < 8)
            {
                shell.Execute("end");
            }

            Assert.Equal(result, scene.Hud.text);
            // Neither behaviour kills anything, so there is no experience and the player stays at
            // level 1.
            Assert.Equal(1, scene.Session.Player.Level);
        }

        // One shot kills the first wave (health 1): its experience reaches no level, the first level (mirror and
        // prism) or two at once (two more mirrors). Where placing does not consume, a card stands for a kind.
        [Theory]
        [InlineData(null, 1, 1, "MIRROR MIRROR PRISM")]
        [InlineData(null, 2, 2, "MIRROR MIRROR MIRROR PRISM PRISM")]
        [InlineData(null, 5, 3, "MIRROR MIRROR MIRROR MIRROR MIRROR PRISM PRISM")]
        [InlineData("level.2", 1, 2, "MIRROR PRISM")]
        public void KillsExperience_AddsTheReachedLevelsRewardCards(string level, int experience, int playerLevel, string cards)
        {
            (CoreScene scene, CommandShell shell) = Start(level, s =>
            {
                // With one health, the single committed shot kills the whole first wave.
                CoreScene.Set(s.Configuration.Enemy.Stats, "_maxHealth", 1f);
                CoreScene.Set(s.Configuration.Enemy.Stats, "_experienceReward", experience);
            });
            int enemies = scene.Enemies.Length;
            shell.Execute("end");

            // Every enemy present at load is destroyed in that one END TURN.
            Assert.Equal(enemies, scene.Session.Level.DestroyedEnemyCount);
            Assert.Equal(playerLevel, scene.Session.Player.Level);
            // Keeps the lines of the cards listing that end in " shown" and takes their third
            // word, the card's name.
            IEnumerable<string> shown = shell.Execute("cards").Split('\n')
                .Where(line => line.EndsWith(" shown")).Select(line => line.Split(' ')[2]);
            // Sorted, so the comparison does not depend on card order.
            Assert.Equal(cards, string.Join(" ", shown.OrderBy(name => name)));
        }

        // Loads the Core scene; `tune` changes the configuration as the inspector would, then RESTART reloads it.
        private static (CoreScene, CommandShell) Start(string level = null, Action<CoreScene> tune = null)
        {
            // Clears state left by earlier tests before loading.
            UnityHost.Reset();
            CoreScene scene = CoreScene.Load(level);
            var shell = new CommandShell(scene);
            if (tune != null)
            {
                tune(scene);
                shell.Execute("restart");
            }

            return (scene, shell);
        }

        /// <summary>
        /// The distance from the world origin in the XY plane; z is ignored.
        /// </summary>
        private static float Distance(Enemy enemy) => ((Vector2)enemy.transform.position).magnitude;

        /// <summary>
        /// Once the level has ended, the turns must not go on: the phase is Idle, END TURN is
        /// refused, and three more seconds change neither the HUD nor any enemy position.
        /// </summary>
        private static void AssertTurnsStopped(CoreScene scene, CommandShell shell)
        {
            string hud = scene.Hud.text;
            Vector3[] positions = scene.Enemies.Select(e => e.transform.position).ToArray();
            Assert.Equal(BattlePhase.Idle, scene.Turns.Phase);
            Assert.False(scene.EndTurnButton.interactable);
            Assert.StartsWith("END TURN is not interactable", shell.Execute("end"));
            shell.Execute("wait 3");
            Assert.Equal(hud, scene.Hud.text);
            Assert.Equal(positions, scene.Enemies.Select(e => e.transform.position));
        }
    }
}
