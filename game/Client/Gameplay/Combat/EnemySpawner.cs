/*
 * Spawns enemies from a turn-based schedule and remembers which turns it has already handled.
 * Configure installs the schedule and enemy definition, then clears that memory. SpawnForTurn
 * handles each turn at most once: for every matching entry it instantiates Count copies of the
 * definition's prefab in a row centred on the spawner, configures each one and raises
 * EnemySpawned. IsExhausted uses the same set of handled turns to say whether any scheduled turn
 * is still outstanding. The definition is only set through Configure, so a spawner that uses only
 * its serialized schedule logs an error for each matching entry.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;

namespace Client.Gameplay.Combat
{
    public sealed class EnemySpawner : MonoBehaviour
    {
        [SerializeField] private EnemySpawnSchedule _schedule = new();
        [SerializeField] private Transform _spawnParent;
        [SerializeField] private Vector2 _offsetPerEnemy;

        private EnemyDefinition _enemyDefinition;
        /// <summary>
        /// Turns already passed to SpawnForTurn. ResetSchedule is the only way to clear it, and
        /// Configure calls that.
        /// </summary>
        private readonly HashSet<int> _resolvedTurns = new();

        public EnemySpawnSchedule Schedule => _schedule;

        public event Action<Enemy> EnemySpawned;

        public void Configure(
            EnemySpawnSchedule schedule,
            EnemyDefinition enemyDefinition,
            Vector2 offsetPerEnemy,
            Transform spawnParent = null)
        {
            _schedule = schedule ?? throw new ArgumentNullException(nameof(schedule));
            _enemyDefinition = enemyDefinition ?? throw new ArgumentNullException(nameof(enemyDefinition));
            _offsetPerEnemy = offsetPerEnemy;
            _spawnParent = spawnParent;
            ResetSchedule();
        }

        [PublicAPI]
        public int SpawnForTurn(int turnNumber)
        {
            // HashSet.Add returns false for a repeat, so a second call for the same turn returns
            // 0. The turn counts as handled even when no entry matches or the prefab is missing.
            if (turnNumber < 1 || _schedule == null || !_resolvedTurns.Add(turnNumber))
                return 0;

            var spawned = 0;
            var entries = _schedule.Entries;
            for (var entryIndex = 0; entryIndex < entries.Count; entryIndex++)
            {
                var entry = entries[entryIndex];
                if (entry == null || entry.TurnNumber != turnNumber)
                    continue;

                var definition = _enemyDefinition;
                if (definition == null || definition.Prefab == null)
                {
                    Debug.LogError(
                        $"Enemy definition or prefab is missing for spawn turn {turnNumber}.",
                        this);
                    continue;
                }

                for (var spawnIndex = 0; spawnIndex < entry.Count; spawnIndex++)
                {
                    // Centres the row on the spawner. A count of 3 gives sides -1, 0 and 1, and a
                    // count of 2 gives -0.5 and 0.5.
                    var side = spawnIndex - ((entry.Count - 1) * 0.5f);
                    Vector3 localOffset = _offsetPerEnemy * side;
                    // The offset is in the spawner's local space, so the row follows its rotation
                    // and scale.
                    var worldPosition = transform.TransformPoint(localOffset);
                    var enemy = Instantiate(
                        definition.Prefab,
                        worldPosition,
                        transform.rotation,
                        _spawnParent);
                    enemy.Configure(definition);
                    EnemySpawned?.Invoke(enemy);
                    spawned++;
                }
            }

            return spawned;
        }

        [PublicAPI]
        public void ResetSchedule()
        {
            _resolvedTurns.Clear();
        }

        [PublicAPI]
        public bool IsExhausted(int currentTurn)
        {
            if (_schedule == null || _schedule.Entries.Count == 0)
                return true;

            // Before LastScheduledTurn the schedule counts as unfinished without checking any
            // entries.
            if (currentTurn < _schedule.LastScheduledTurn)
                return false;

            var entries = _schedule.Entries;
            for (var index = 0; index < entries.Count; index++)
            {
                var entry = entries[index];
                // An entry with Count 0 still needs its turn handled, and null entries are
                // skipped.
                if (entry != null && !_resolvedTurns.Contains(entry.TurnNumber))
                    return false;
            }

            return true;
        }
    }
}
