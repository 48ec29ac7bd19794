/*
 * An asset that bundles the defaults and catalogs for a run. The list and progression getters
 * rebuild a null field as an empty one, so they never return null. The default player, inventory,
 * level and enemy are returned as stored. A level's override is taken before the default for
 * player and inventory, and levels are looked up by id in the catalog. Initialize overwrites every
 * field in one call and copies the two lists.
 */
using System.Collections.Generic;
using Client.Gameplay.Combat;
using RalriLio.Battlefield.Placement;
using UnityEngine;

namespace RalriLio.Game.Configuration
{
    [CreateAssetMenu(fileName = "Game Configuration", menuName = "Glass Defender/Configuration/Game Configuration")]
    public sealed class GameConfiguration : ScriptableObject
    {
        [UnityEngine.SerializeField]
        private PlayerDefinition _defaultPlayer = new PlayerDefinition();

        [UnityEngine.SerializeField]
        private InventoryDefinition _defaultInventory = new InventoryDefinition();

        // By reference, so that the default level is one of the catalog's levels.
        [UnityEngine.SerializeReference]
        private LevelDefinition _defaultLevel;

        [UnityEngine.SerializeReference]
        private List<LevelDefinition> _levels = new List<LevelDefinition>();

        [UnityEngine.SerializeField]
        private List<OpticalPlacementDefinition> _opticalElements = new List<OpticalPlacementDefinition>();

        [UnityEngine.SerializeField]
        private ProgressionRules _progression = new ProgressionRules();

        [UnityEngine.SerializeField]
        private EnemyDefinition _enemy = new EnemyDefinition();

        public PlayerDefinition DefaultPlayer => _defaultPlayer;
        public InventoryDefinition DefaultInventory => _defaultInventory;
        public LevelDefinition DefaultLevel => _defaultLevel;
        /// <summary>
        /// Assigning inside the getter repairs the field, so later reads reuse the same empty list.
        /// </summary>
        public IReadOnlyList<LevelDefinition> Levels => _levels ?? (_levels = new List<LevelDefinition>());
        public IReadOnlyList<OpticalPlacementDefinition> OpticalElements =>
            _opticalElements ?? (_opticalElements = new List<OpticalPlacementDefinition>());
        public ProgressionRules Progression => _progression ?? (_progression = new ProgressionRules());
        public EnemyDefinition Enemy => _enemy;

        public PlayerDefinition ResolvePlayer(LevelDefinition level)
        {
            // A null level and a level without an override both fall back to the default, which
            // may itself be null.
            return level?.PlayerOverride ?? _defaultPlayer;
        }

        public InventoryDefinition ResolveInventory(LevelDefinition level)
        {
            return level?.StartingInventoryOverride ?? _defaultInventory;
        }

        public bool TryGetLevel(ContentId id, out LevelDefinition level)
        {
            // Null catalog entries are skipped; when ids repeat, the first match in list order
            // wins.
            IReadOnlyList<LevelDefinition> levels = Levels;
            int count = levels.Count;
            for (int i = 0; i < count; i++)
            {
                // ContentId equality trims both sides, so "lvl" matches " lvl".
                if (levels[i] != null && levels[i].Id.Equals(id))
                {
                    level = levels[i];
                    return true;
                }
            }

            level = null;
            return false;
        }

        internal void Initialize(
            PlayerDefinition defaultPlayer,
            InventoryDefinition defaultInventory,
            LevelDefinition defaultLevel,
            IReadOnlyList<LevelDefinition> levels,
            IReadOnlyList<OpticalPlacementDefinition> opticalElements,
            ProgressionRules progression,
            EnemyDefinition enemy)
        {
            _defaultPlayer = defaultPlayer;
            _defaultInventory = defaultInventory;
            _defaultLevel = defaultLevel;
            // The list is copied, so later changes to the caller's list do not reach the asset.
            _levels = levels == null
                ? new List<LevelDefinition>()
                : new List<LevelDefinition>(levels);
            _opticalElements = opticalElements == null
                ? new List<OpticalPlacementDefinition>()
                : new List<OpticalPlacementDefinition>(opticalElements);
            // Unlike the lists, progression is stored as given; a null here is replaced on the
            // next Progression read.
            _progression = progression;
            _enemy = enemy;
        }
    }
}
