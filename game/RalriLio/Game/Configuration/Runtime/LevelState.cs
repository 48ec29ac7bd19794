/*
 * Tracks one level run: its status, the turns it started and finished, and enemy counters. Status
 * moves from NotStarted to InProgress, then to Completed or Failed. Whichever of Complete or Fail
 * is called first wins, and later calls are ignored. Turn numbers below 1 are stored as 1.
 */
using UnityEngine;

namespace RalriLio.Game.Configuration.Runtime
{
    public enum LevelRunStatus
    {
        NotStarted = 0,
        InProgress = 1,
        Completed = 2,
        Failed = 3
    }

    public sealed class LevelState
    {
        public LevelState(ContentId levelId, int seed)
        {
            LevelId = levelId;
            // A seed of 0 becomes 1.
            Seed = seed == 0 ? 1 : seed;
        }

        public ContentId LevelId { get; }
        public int Seed { get; }
        public LevelRunStatus Status { get; private set; }
        public int StartedTurn { get; private set; }
        public int FinishedTurn { get; private set; }
        public int SpawnedEnemyCount { get; private set; }
        public int ActiveEnemyCount { get; private set; }
        public int DestroyedEnemyCount { get; private set; }
        public int ReachedBaseEnemyCount { get; private set; }

        public bool IsCompleted => Status == LevelRunStatus.Completed;
        public bool IsFailed => Status == LevelRunStatus.Failed;
        public bool IsFinished => IsCompleted || IsFailed;

        public void Start(int turnNumber)
        {
            // Only the first Start call counts. Complete and Fail don't require Start, so a run
            // can finish from NotStarted with StartedTurn still 0.
            if (Status != LevelRunStatus.NotStarted)
            {
                return;
            }

            StartedTurn = Mathf.Max(1, turnNumber);
            Status = LevelRunStatus.InProgress;
        }

        public void RecordEnemySpawned()
        {
            // Spawns after the run has finished are ignored. Destroyed and reached-base counts
            // still rise after finishing.
            if (IsFinished)
            {
                return;
            }

            SpawnedEnemyCount++;
            ActiveEnemyCount++;
        }

        public void RecordEnemyDestroyed()
        {
            DestroyedEnemyCount++;
            // ActiveEnemyCount stops at zero, so a destroy with no matching spawn can't make it
            // negative.
            ActiveEnemyCount = Mathf.Max(0, ActiveEnemyCount - 1);
        }

        public void RecordEnemyReachedBase()
        {
            ReachedBaseEnemyCount++;
            ActiveEnemyCount = Mathf.Max(0, ActiveEnemyCount - 1);
        }

        public void Complete(int turnNumber)
        {
            if (IsFinished)
            {
                return;
            }

            FinishedTurn = Mathf.Max(1, turnNumber);
            Status = LevelRunStatus.Completed;
        }

        public void Fail(int turnNumber)
        {
            if (IsFinished)
            {
                return;
            }

            FinishedTurn = Mathf.Max(1, turnNumber);
            Status = LevelRunStatus.Failed;
        }
    }
}
