/*
 * Describes one level: its board, an optional player and starting inventory, its enemy spawners
 * and its rules. Each override is gated by a bool flag, and the getter returns null when the flag
 * is off, even if a reference is stored. Board and Rules create defaults when the serialized field
 * is null, so those getters never return null. Initialize sets each flag from whether the matching
 * override argument is non-null, copies the spawner list, and rejects a null board or null rules.
 */
using System;
using System.Collections.Generic;

namespace RalriLio.Game.Configuration
{
    [Serializable]
    public sealed class LevelDefinition : ContentDefinition
    {
        [UnityEngine.SerializeField]
        private BoardDefinition _board = new BoardDefinition();

        [UnityEngine.SerializeField]
        private bool _usePlayerOverride;

        [UnityEngine.SerializeField]
        private PlayerDefinition _playerOverride;

        [UnityEngine.SerializeField]
        private bool _useStartingInventoryOverride;

        [UnityEngine.SerializeField]
        private InventoryDefinition _startingInventoryOverride;

        [UnityEngine.SerializeField]
        private List<EnemySpawnerDefinition> _enemySpawners = new List<EnemySpawnerDefinition>();

        [UnityEngine.SerializeField]
        private LevelRules _rules = new LevelRules();

        /// <summary>
        /// Lazily replaces a null serialized board with a default 12×12 board and stores it, so
        /// later reads return the same instance.
        /// </summary>
        public BoardDefinition Board => _board ?? (_board = new BoardDefinition());
        /// <summary>
        /// With the flag off this yields null while the stored reference is kept, so switching the
        /// flag back on restores the earlier override.
        /// </summary>
        public PlayerDefinition PlayerOverride => _usePlayerOverride ? _playerOverride : null;
        public InventoryDefinition StartingInventoryOverride =>
            _useStartingInventoryOverride ? _startingInventoryOverride : null;
        public IReadOnlyList<EnemySpawnerDefinition> EnemySpawners => _enemySpawners;
        public LevelRules Rules => _rules ?? (_rules = new LevelRules());

        internal void Initialize(
            ContentId id,
            string displayName,
            BoardDefinition board,
            PlayerDefinition playerOverride,
            InventoryDefinition startingInventoryOverride,
            IReadOnlyList<EnemySpawnerDefinition> enemySpawners,
            LevelRules rules)
        {
            InitializeIdentity(id, displayName);
            // A null board and null rules throw, while a null spawner list becomes an empty one;
            // identity is assigned before either check runs.
            _board = board ?? throw new ArgumentNullException(nameof(board));
            _usePlayerOverride = playerOverride != null;
            _playerOverride = playerOverride;
            _useStartingInventoryOverride = startingInventoryOverride != null;
            _startingInventoryOverride = startingInventoryOverride;
            _enemySpawners = enemySpawners == null
                ? new List<EnemySpawnerDefinition>()
                : new List<EnemySpawnerDefinition>(enemySpawners);
            _rules = rules ?? throw new ArgumentNullException(nameof(rules));
        }
    }
}
