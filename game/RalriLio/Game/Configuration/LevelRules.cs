/*
 * Groups a level's rules into three serializable parts: placement, enemy phase and victory. Each
 * part stores raw inspector values, exposes getters that clamp them to usable ranges, and offers
 * an IsValid check over the raw values that the configuration validator uses. LevelRules throws on
 * null parts passed to its constructor, but for serialized nulls it creates a default part on
 * first access. The static Default and SurviveAllWaves properties build a new instance on every
 * read.
 */
using System;

namespace RalriLio.Game.Configuration
{
    [Serializable]
    public sealed class LevelRules
    {
        [UnityEngine.SerializeField]
        private PlacementRules _placement = new PlacementRules();

        [UnityEngine.SerializeField]
        private EnemyPhaseRules _enemyPhase = new EnemyPhaseRules();

        [UnityEngine.SerializeField]
        private VictoryRules _victory = new VictoryRules();

        /// <summary>
        /// Leaves the field initializers in place, so each part starts with its default values.
        /// </summary>
        public LevelRules()
        {
        }

        public LevelRules(
            PlacementRules placement,
            EnemyPhaseRules enemyPhase,
            VictoryRules victory)
        {
            _placement = placement ?? throw new ArgumentNullException(nameof(placement));
            _enemyPhase = enemyPhase ?? throw new ArgumentNullException(nameof(enemyPhase));
            _victory = victory ?? throw new ArgumentNullException(nameof(victory));
        }

        public static LevelRules Default => new LevelRules();
        /// <summary>
        /// Replaces a null serialized part with a fresh default and stores it, so later reads
        /// return the same instance.
        /// </summary>
        public PlacementRules Placement => _placement ?? (_placement = new PlacementRules());
        public EnemyPhaseRules EnemyPhase => _enemyPhase ?? (_enemyPhase = new EnemyPhaseRules());
        public VictoryRules Victory => _victory ?? (_victory = new VictoryRules());
    }

    [Serializable]
    public sealed class PlacementRules
    {
        [UnityEngine.SerializeField]
        private bool _snapToGrid = true;

        [UnityEngine.SerializeField]
        private bool _consumeInventoryOnPlacement = true;

        /// <summary>
        /// Measured in cells, not world units; the default of 1 reserves a one-cell radius around
        /// the centre.
        /// </summary>
        [UnityEngine.SerializeField]
        [UnityEngine.Min(0f)]
        private float _reservedCenterRadiusInCells = 1f;

        public PlacementRules()
        {
        }

        public PlacementRules(
            bool snapToGrid,
            bool consumeInventoryOnPlacement,
            float reservedCenterRadiusInCells)
        {
            _snapToGrid = snapToGrid;
            _consumeInventoryOnPlacement = consumeInventoryOnPlacement;
            _reservedCenterRadiusInCells = reservedCenterRadiusInCells;
        }

        public bool SnapToGrid => _snapToGrid;

        public bool ConsumeInventoryOnPlacement => _consumeInventoryOnPlacement;

        /// <summary>
        /// Negative raw values read as 0 here; IsValid still reports them as invalid.
        /// </summary>
        public float ReservedCenterRadiusInCells =>
            UnityEngine.Mathf.Max(0f, _reservedCenterRadiusInCells);

        /// <summary>
        /// Zero is allowed and NaN is rejected; positive infinity also passes, because it compares
        /// greater than or equal to zero.
        /// </summary>
        public bool IsValid => _reservedCenterRadiusInCells >= 0f &&
                               !float.IsNaN(_reservedCenterRadiusInCells);
    }

    [Serializable]
    public sealed class EnemyPhaseRules
    {
        [UnityEngine.SerializeField]
        [UnityEngine.Min(0f)]
        private float _movementDurationSeconds = 0.35f;

        [UnityEngine.SerializeField]
        [UnityEngine.Min(0f)]
        private float _delayBetweenAttacksSeconds = 0.1f;

        [UnityEngine.SerializeField]
        private LevelEnemySpawnTiming _spawnTiming = LevelEnemySpawnTiming.AfterActions;

        [UnityEngine.SerializeField]
        private bool _spawnFirstWaveOnLoad = true;

        public EnemyPhaseRules()
        {
        }

        /// <summary>
        /// spawnFirstWaveOnLoad defaults to true, matching the field default, so callers that omit
        /// it get the same behaviour as a default instance.
        /// </summary>
        public EnemyPhaseRules(
            float movementDurationSeconds,
            float delayBetweenAttacksSeconds,
            LevelEnemySpawnTiming spawnTiming,
            bool spawnFirstWaveOnLoad = true)
        {
            _movementDurationSeconds = movementDurationSeconds;
            _delayBetweenAttacksSeconds = delayBetweenAttacksSeconds;
            _spawnTiming = spawnTiming;
            _spawnFirstWaveOnLoad = spawnFirstWaveOnLoad;
        }

        public static EnemyPhaseRules Default => new EnemyPhaseRules();
        /// <summary>
        /// Clamped to non-negative values for timing use; IsValid reports negative or NaN raw
        /// values.
        /// </summary>
        public float MovementDurationSeconds => UnityEngine.Mathf.Max(0f, _movementDurationSeconds);
        public float DelayBetweenAttacksSeconds => UnityEngine.Mathf.Max(0f, _delayBetweenAttacksSeconds);
        public LevelEnemySpawnTiming SpawnTiming => _spawnTiming;
        public bool SpawnFirstWaveOnLoad => _spawnFirstWaveOnLoad;
        /// <summary>
        /// Both durations may be zero; only negative or NaN raw values make the rules invalid.
        /// </summary>
        public bool IsValid => _movementDurationSeconds >= 0f &&
                               !float.IsNaN(_movementDurationSeconds) &&
                               _delayBetweenAttacksSeconds >= 0f &&
                               !float.IsNaN(_delayBetweenAttacksSeconds);
    }

    [Serializable]
    public sealed class VictoryRules
    {
        [UnityEngine.SerializeField]
        private VictoryConditionType _condition;

        [UnityEngine.SerializeField]
        [UnityEngine.Min(1)]
        private int _requiredEnemyCount = 1;

        public VictoryRules()
        {
        }

        public VictoryRules(VictoryConditionType condition, int requiredEnemyCount)
        {
            _condition = condition;
            _requiredEnemyCount = requiredEnemyCount;
        }

        /// <summary>
        /// Returns a new instance with field defaults: the zero-value condition and a required
        /// count of 1.
        /// </summary>
        public static VictoryRules SurviveAllWaves => new VictoryRules();
        public VictoryConditionType Condition => _condition;
        /// <summary>
        /// Clamped to at least 1, so a raw 0 reads as 1.
        /// </summary>
        public int RequiredEnemyCount => UnityEngine.Mathf.Max(1, _requiredEnemyCount);
        /// <summary>
        /// The count is checked only for DestroyEnemyCount; any other condition is valid even with
        /// a count of 0 or less.
        /// </summary>
        public bool IsValid => _condition != VictoryConditionType.DestroyEnemyCount ||
                               _requiredEnemyCount > 0;
    }
}
