/*
 * Checks turn-level rules on their own: when the enemy phase schedules the next wave, how an
 * EnemySpawner spawns, spreads and runs out of its schedule, and how LevelState counts a run. Each
 * test starts from a reset host. Spawner tests go through NewSpawner, which puts a spawner at (5,
 * 1), configures it with a (1, 0) vector, and takes the schedule and enemy definition the test
 * passes in.
 */
using System.Collections.Generic;
using Client.Gameplay.Combat;
using RalriLio.Battle.Turns;
using RalriLio.Game.Configuration;
using RalriLio.Game.Configuration.Runtime;
using UnityEngine;
using Xunit;

namespace GlassDefender.Tests
{
    public class TurnRulesTests
    {
        public TurnRulesTests()
        {
            UnityHost.Reset();
        }

        /// <summary>
        /// Only AfterActions with a first wave on load schedules the next turn: 1 gives 2, 0 also
        /// gives 2, and int.MaxValue stays int.MaxValue instead of overflowing. Without the first
        /// wave, or with BeforeActions, the current turn comes back unchanged.
        /// </summary>
        [Theory]
        [InlineData(EnemySpawnTiming.AfterActions, true, 1, 2)]
        [InlineData(EnemySpawnTiming.AfterActions, true, 0, 2)]
        [InlineData(EnemySpawnTiming.AfterActions, true, int.MaxValue, int.MaxValue)]
        [InlineData(EnemySpawnTiming.AfterActions, false, 3, 3)]
        [InlineData(EnemySpawnTiming.BeforeActions, true, 3, 3)]
        public void EnemyPhaseSettings_SpawnsTheNextTurnsWave_OnlyAfterActionsWithAFirstWaveOnLoad(
            EnemySpawnTiming timing, bool firstWaveOnLoad, int currentTurn, int expected) =>
            Assert.Equal(expected, new EnemyPhaseSettings(10f, 0.35f, 0.1f, timing, firstWaveOnLoad).ResolveScheduledTurn(currentTurn));

        [Fact]
        public void EnemySpawner_SpawnsATurnsEntriesOnce_SpreadAroundItself()
        {
            var schedule = new EnemySpawnSchedule(new[] { new EnemySpawnEntry(1, 1), new EnemySpawnEntry(2, 2) });
            var stats = new EnemyStats(4f, 1f, 0.5f, 1f, 1, EnemyBaseContactBehavior.RemainAndAttack);
            EnemySpawner spawner = NewSpawner(schedule, TestContent.Enemy(stats));
            var spawned = new List<Enemy>();
            spawner.EnemySpawned += spawned.Add;

            // Turn 2's entry gives 2 enemies. A second call for the same turn returns 0 because
            // that turn has already been spawned.
            Assert.Equal(2, spawner.SpawnForTurn(2));
            Assert.Equal(0, spawner.SpawnForTurn(2));

            Assert.Equal(2, spawned.Count);
            // The two enemies sit 1 apart along (1, 0), centred on the spawner's x of 5, so they
            // land at 4.5 and 5.5 with its y of 1.
            Assert.Equal(new Vector3(4.5f, 1f, 0f), spawned[0].transform.position);
            Assert.Equal(new Vector3(5.5f, 1f, 0f), spawned[1].transform.position);
            // The 4 given as the first EnemyStats value becomes each enemy's health.
            Assert.All(spawned, enemy => Assert.Equal(4f, enemy.CurrentHealth));
            Assert.Equal(2, Object.FindObjectsByType<Enemy>(FindObjectsInactive.Exclude, FindObjectsSortMode.None).Length);
        }

        [Fact]
        public void EnemySpawner_SpawnsNothing_WithoutAnEnemyPrefab()
        {
            var schedule = new EnemySpawnSchedule(new[] { new EnemySpawnEntry(1, 2) });
            // A default EnemyDefinition has no prefab, so the 2 enemies scheduled for turn 1
            // become 0 spawned.
            EnemySpawner spawner = NewSpawner(schedule, new EnemyDefinition());

            Assert.Equal(0, spawner.SpawnForTurn(1));
        }

        [Fact]
        public void EnemySpawner_IsExhausted_OnceEveryScheduledTurnIsSpawned()
        {
            var schedule = new EnemySpawnSchedule(new[] { new EnemySpawnEntry(1, 1), new EnemySpawnEntry(3, 1) });
            EnemySpawner spawner = NewSpawner(schedule, TestContent.Enemy());

            // After turns 1 and 3 spawn, IsExhausted(3) is true but IsExhausted(2) is false.
            // ResetSchedule makes turn 3 pending again, and an empty schedule counts as exhausted
            // from turn 1.
            spawner.SpawnForTurn(1);
            Assert.False(spawner.IsExhausted(3));
            spawner.SpawnForTurn(3);
            Assert.False(spawner.IsExhausted(2));
            Assert.True(spawner.IsExhausted(3));
            spawner.ResetSchedule();
            Assert.False(spawner.IsExhausted(3));
            Assert.True(NewSpawner(new EnemySpawnSchedule(), TestContent.Enemy()).IsExhausted(1));
        }

        [Fact]
        public void LevelState_StartsOnce_FinishesOnce_AndCountsNoSpawnAfterItsEnd()
        {
            // The second Start and the Complete after Fail are ignored, so turns 1 and 4 remain.
            // The spawn recorded after the end is not counted.
            var level = new LevelState(new ContentId("level.1"), 7);
            level.Start(0);
            level.Start(5);
            level.RecordEnemySpawned();

            level.Fail(4);
            level.Complete(5);
            level.RecordEnemySpawned();

            Assert.Equal((1, LevelRunStatus.Failed, 4), (level.StartedTurn, level.Status, level.FinishedTurn));
            Assert.Equal((1, 1), (level.SpawnedEnemyCount, level.ActiveEnemyCount));
        }

        [Fact]
        public void LevelState_CountsRemovals_WithoutGoingBelowNoActiveEnemy()
        {
            // With one enemy active, a destroy and a reached-base each raise their own counter to
            // 1, while the active count stops at 0 instead of dropping to -1.
            var level = new LevelState(new ContentId("level.1"), 7);
            level.Start(1);
            level.RecordEnemySpawned();

            level.RecordEnemyDestroyed();
            level.RecordEnemyReachedBase();

            Assert.Equal((1, 1, 0), (level.DestroyedEnemyCount, level.ReachedBaseEnemyCount, level.ActiveEnemyCount));
        }

        private static EnemySpawner NewSpawner(EnemySpawnSchedule schedule, EnemyDefinition enemy)
        {
            var spawner = new GameObject("Spawner").AddComponent<EnemySpawner>();
            // The expected spawn positions in these tests are measured from this (5, 1) position.
            spawner.transform.position = new Vector3(5f, 1f, 0f);
            spawner.Configure(schedule, enemy, new Vector2(1f, 0f));
            return spawner;
        }
    }
}
