/*
 * Tracks one level run and decides when it ends. Spawners are registered by LevelLoader, and each
 * spawned enemy is kept in an active set until its Removed event. Each removal updates the
 * session's counts and experience, and then victory is checked again. Begin starts the run, fails
 * it at once if the player is already dead, and listens for a later defeat. Either ending raises
 * ProgressChanged and LevelFinished and then stops the battle.
 */
using System;
using System.Collections.Generic;
using Client.Gameplay.Combat;
using RalriLio.Battle.Turns;
using RalriLio.Game.Configuration;
using RalriLio.Game.Configuration.Runtime;
using VContainer;

namespace RalriLio.Battle.Levels
{
    public sealed class LevelProgressController : IDisposable
    {
        private readonly GameSession _session;
        private readonly IBattleTurnSystem _battleTurns;
        private readonly PlayerHealth _playerHealth;
        private readonly List<EnemySpawner> _spawners = new();
        /// <summary>
        /// A set, so an enemy reported twice is counted once, and only enemies seen spawning are
        /// counted on removal.
        /// </summary>
        private readonly HashSet<Enemy> _activeEnemies = new();
        private bool _hasBegun;
        private bool _isDisposed;

        [Inject]
        public LevelProgressController(
            GameSession session,
            IBattleTurnSystem battleTurns,
            PlayerHealth playerHealth)
        {
            _session = session;
            _battleTurns = battleTurns;
            _playerHealth = playerHealth;
        }

        public event Action ProgressChanged;
        public event Action<LevelRunStatus> LevelFinished;

        public void RegisterSpawner(EnemySpawner spawner)
        {
            if (_isDisposed)
            {
                throw new ObjectDisposedException(nameof(LevelProgressController));
            }

            if (spawner == null || _spawners.Contains(spawner))
            {
                return;
            }

            _spawners.Add(spawner);
            // Every spawner is checked by AreAllWavesResolved, and a null spawner is skipped
            // there.
            spawner.EnemySpawned += HandleEnemySpawned;
        }

        public void Begin()
        {
            // Begin runs once; later calls and calls after Dispose do nothing.
            if (_isDisposed || _hasBegun)
            {
                return;
            }

            _hasBegun = true;
            _playerHealth.Defeated += HandlePlayerDefeated;
            _session.Level.Start(CurrentTurn);
            ProgressChanged?.Invoke();

            // Covers a player who is already dead before the Defeated subscription could see it
            // happen.
            if (!_playerHealth.IsAlive)
            {
                HandlePlayerDefeated();
                return;
            }

            Evaluate();
        }

        public void Evaluate()
        {
            // Nothing is evaluated before Begin, and a run that already finished cannot be
            // completed again.
            if (!_hasBegun || _session.Level.Status != LevelRunStatus.InProgress)
            {
                return;
            }

            var victory = _session.LevelDefinition.Rules.Victory;
            // SurviveAllWaves needs every spawner exhausted and no active enemies.
            // DestroyEnemyCount wins when destroyed count reaches the requirement, so 10 of 10 is
            // a win. Any other condition never wins here.
            bool hasVictory = victory.Condition switch
            {
                VictoryConditionType.SurviveAllWaves =>
                    AreAllWavesResolved() && _activeEnemies.Count == 0,
                VictoryConditionType.DestroyEnemyCount =>
                    _session.Level.DestroyedEnemyCount >= victory.RequiredEnemyCount,
                _ => false,
            };

            if (!hasVictory)
            {
                return;
            }

            // The run is marked complete before listeners hear of it and before the battle is
            // stopped, so handlers see the final status.
            _session.Level.Complete(CurrentTurn);
            ProgressChanged?.Invoke();
            LevelFinished?.Invoke(LevelRunStatus.Completed);
            _battleTurns.StopBattle();
        }

        public void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }

            _isDisposed = true;
            _playerHealth.Defeated -= HandlePlayerDefeated;

            for (int index = 0; index < _spawners.Count; ++index)
            {
                if (_spawners[index] != null)
                {
                    _spawners[index].EnemySpawned -= HandleEnemySpawned;
                }
            }

            foreach (Enemy enemy in _activeEnemies)
            {
                if (enemy != null)
                {
                    enemy.Removed -= HandleEnemyRemoved;
                }
            }

            _spawners.Clear();
            _activeEnemies.Clear();
        }

        /// <summary>
        /// Clamped so a turn number of 0 or less is recorded as turn 1.
        /// </summary>
        private int CurrentTurn => Math.Max(1, _battleTurns.TurnNumber);

        private void HandleEnemySpawned(Enemy enemy)
        {
            if (enemy == null || !_activeEnemies.Add(enemy))
            {
                return;
            }

            enemy.Removed += HandleEnemyRemoved;
            _session.Level.RecordEnemySpawned();
            ProgressChanged?.Invoke();
        }

        private void HandleEnemyRemoved(Enemy enemy, EnemyRemovalReason reason)
        {
            if (enemy == null || !_activeEnemies.Remove(enemy))
            {
                return;
            }

            enemy.Removed -= HandleEnemyRemoved;

            // Any reason other than Destroyed counts as an enemy reaching the base, with no
            // experience granted.
            if (reason == EnemyRemovalReason.Destroyed)
            {
                _session.Level.RecordEnemyDestroyed();
                _session.GrantExperience(enemy.Stats.ExperienceReward);
            }
            else
            {
                _session.Level.RecordEnemyReachedBase();
            }

            ProgressChanged?.Invoke();
            // Re-checked on every removal, so the last kill or the last enemy leaving can complete
            // the level.
            Evaluate();
        }

        private void HandlePlayerDefeated()
        {
            // A level that already finished, for example by victory, is never switched to failed.
            if (!_hasBegun || _session.Level.IsFinished)
            {
                return;
            }

            _session.Level.Fail(CurrentTurn);
            ProgressChanged?.Invoke();
            LevelFinished?.Invoke(LevelRunStatus.Failed);
            _battleTurns.StopBattle();
        }

        private bool AreAllWavesResolved()
        {
            // With no spawners this is always false, so SurviveAllWaves can never complete such a
            // level.
            if (_spawners.Count == 0)
            {
                return false;
            }

            int currentTurn = CurrentTurn;

            for (int index = 0; index < _spawners.Count; ++index)
            {
                EnemySpawner spawner = _spawners[index];

                if (spawner != null && !spawner.IsExhausted(currentTurn))
                {
                    return false;
                }
            }

            return true;
        }
    }
}
