/*
 * Tests the combat and progression rules directly, without loading a scene. It covers enemy damage
 * and removal, the enemy's turn plan towards the base, experience and levelling, health clamping,
 * and the level-up rewards that a game session grants. The constructor resets the Unity host, so
 * each test starts with no objects left over from another. Enemies are components on fresh
 * GameObjects, configured with 3 health, a step of 1 and a range of 0.5.
 */
using System;
using System.Collections.Generic;
using Client.Gameplay.Combat;
using RalriLio.Battlefield.Placement;
using RalriLio.Game.Configuration;
using RalriLio.Game.Configuration.Runtime;
using UnityEngine;
using Xunit;

namespace GlassDefender.Tests
{
    public class CombatRulesTests
    {
        /// <summary>
        /// xUnit creates a new instance for every test, so this reset runs before each test.
        /// </summary>
        public CombatRulesTests()
        {
            UnityHost.Reset();
        }

        [Fact]
        public void Enemy_LosesHealth_AndIsRemovedOnceAtZero_ThenDestroyedAtFrameEnd()
        {
            // Health starts at 3 (see NewEnemy), so 1.5 damage leaves 1.5 and raises no removal.
            Enemy enemy = NewEnemy(EnemyBaseContactBehavior.RemainAndAttack);
            var removals = new List<EnemyRemovalReason>();
            enemy.Removed += (_, reason) => removals.Add(reason);

            enemy.TakeLaserDamage(1.5f);
            Assert.Equal(1.5f, enemy.CurrentHealth);
            Assert.Empty(removals);

            // The 5-point hit takes health to 0, not below, and the next hit lands on a dead
            // enemy; Removed must still have fired only once, with Destroyed.
            enemy.TakeLaserDamage(5f);
            enemy.TakeLaserDamage(1f);
            Assert.Equal(0f, enemy.CurrentHealth);
            Assert.False(enemy.IsAlive);
            Assert.Equal(new[] { EnemyRemovalReason.Destroyed }, removals);

            // The object goes away only when a frame runs; after that, Unity's overloaded ==
            // reports the destroyed component as null.
            UnityHost.RunFrame();
            Assert.True(enemy == null);
        }

        /// <summary>
        /// NaN is tested because subtracting it would turn health into NaN (3 - NaN is NaN), so it
        /// must be ignored like zero.
        /// </summary>
        [Theory]
        [InlineData(0f)]
        [InlineData(float.NaN)]
        public void Enemy_IgnoresDamageThatIsNotPositive(float damage)
        {
            Enemy enemy = NewEnemy(EnemyBaseContactBehavior.RemainAndAttack);

            enemy.TakeLaserDamage(damage);

            Assert.Equal(3f, enemy.CurrentHealth);
        }

        /// <summary>
        /// The base is at the origin in every case. Row one: the distance is 5, and one step along
        /// (-0.6, -0.8) lands at (2.4, 3.2), still 4 away, beyond range 1. Row two: the gap to
        /// range is 3 - 1 = 2, which equals the step, so the enemy lands at x = 1 and attacks.
        /// </summary>
        [Theory]
        [InlineData(3f, 4f, 1f, 0f, 2.4f, 3.2f, false)] // far: a full step along the line to the base
        [InlineData(3f, 0f, 2f, 1f, 1f, 0f, true)] // the gap fits in one step: stops at attack range and attacks
        [InlineData(0.5f, 0f, 2f, 1f, 0.5f, 0f, true)] // already in range: stays and attacks
        public void EnemyTurnRules_StepTowardsTheBase_AndAttackWhenInReach(
            float x, float y, float step, float range, float toX, float toY, bool attacks)
        {
            // The first three arguments are health 3, the step and the range; the rest stay fixed
            // for this test.
            var stats = new EnemyStats(3f, step, range, 1f, 1, EnemyBaseContactBehavior.RemainAndAttack);

            EnemyTurnPlan plan = EnemyTurnRules.Plan(new Vector2(x, y), Vector2.zero, stats);

            // Four decimals absorb float error from the normalised direction.
            Assert.Equal(toX, plan.Destination.x, 4);
            Assert.Equal(toY, plan.Destination.y, 4);
            Assert.Equal(attacks, plan.AttacksBase);
        }

        [Fact]
        public void PlayerState_LevelsUpAtEachThreshold_KeepingTheRest_AndRepeatingTheLastThreshold()
        {
            // The thresholds are 5, then 10, and 10 repeats after that: level 2 needs 5, and
            // levels 3 and 4 need 10 each.
            var player = new PlayerState(TestContent.Player(), new ProgressionRules(new[] { 5, 10 }, 3));

            // GrantExperience returns the number of levels gained: 4 reaches no threshold, and the
            // next 1 makes 5, one level with nothing left over.
            Assert.Equal(0, player.GrantExperience(4));
            Assert.Equal(1, player.GrantExperience(1));
            Assert.Equal((2, 0), (player.Level, player.Experience));
            // From 25: 10 gives level 3, 10 more gives level 4, and the remaining 5 stays as
            // experience, so 2 levels are gained.
            Assert.Equal(2, player.GrantExperience(25));
            Assert.Equal((4, 5), (player.Level, player.Experience));
        }

        [Fact]
        public void PlayerState_GainsNothing_FromNonPositiveAmountsOrWithoutThresholds()
        {
            var player = new PlayerState(TestContent.Player(), new ProgressionRules(new[] { 5 }, 3));
            // With no thresholds, experience still builds up to 1000 but the level stays at 1; the
            // negative grant is dropped entirely.
            var capped = new PlayerState(TestContent.Player(), new ProgressionRules(Array.Empty<int>(), 3));

            Assert.Equal(0, player.GrantExperience(-3));
            Assert.Equal(0, capped.GrantExperience(1000));
            Assert.Equal((1, 0), (player.Level, player.Experience));
            Assert.Equal((1, 1000), (capped.Level, capped.Experience));
        }

        [Fact]
        public void PlayerState_KeepsHealthWithinZeroAndMaximum_AndRefusesNaN()
        {
            // Max health is 10: values outside 0 to 10 are clamped, but NaN must throw instead of
            // being clamped.
            var player = new PlayerState(TestContent.Player(maxHealth: 10f), new ProgressionRules());

            player.SetCurrentHealth(-5f);
            Assert.Equal(0f, player.CurrentHealth);
            player.SetCurrentHealth(15f);
            Assert.Equal(10f, player.CurrentHealth);
            Assert.Throws<ArgumentOutOfRangeException>(() => player.SetCurrentHealth(float.NaN));
        }

        [Fact]
        public void GameSession_GrantsEachReachedLevelsReward_TheLastRewardRepeating()
        {
            // The builder starts from a valid configuration that holds a mirror; the prism is
            // added so a reward can name an element in the catalog.
            var builder = new ConfigurationBuilder();
            OpticalPlacementDefinition prism = TestContent.Element("prism", OpticalElementKind.Prism);
            builder.Elements.Add(prism);
            // Threshold 1 repeats, so 3 experience gives three levels. The first reward pays for
            // the first level up, and the last reward repeats for levels 3 and 4, giving 2 + 2
            // prisms.
            builder.Progression = new ProgressionRules(new[] { 1 }, 3, new[]
            {
                new LevelUpReward(new[] { new InventoryEntry(builder.Mirror, 1) }),
                new LevelUpReward(new[] { new InventoryEntry(prism, 2) })
            });
            GameSession session = GameSessionFactory.Create(builder.Build());
            int grants = 0;
            // ItemsGranted is expected to fire once for the whole grant, not once per level; 3
            // mirrors with 1 granted means the inventory starts with 2.
            session.Inventory.ItemsGranted += () => grants++;

            Assert.Equal(3, session.GrantExperience(3));

            session.Inventory.TryGetAmount(builder.Mirror, out int mirrors);
            session.Inventory.TryGetAmount(prism, out int prisms);
            Assert.Equal((3, 4, 1), (mirrors, prisms, grants));
        }

        /// <summary>
        /// The definition has no prefab or frames; the component is added directly rather than
        /// instantiated, and Configure only needs the stats.
        /// </summary>
        private static Enemy NewEnemy(EnemyBaseContactBehavior behavior)
        {
            Enemy enemy = new GameObject("Enemy").AddComponent<Enemy>();
            enemy.Configure(new EnemyDefinition(null, new EnemyStats(3f, 1f, 0.5f, 1f, 1, behavior), null, 8f));
            return enemy;
        }
    }
}
