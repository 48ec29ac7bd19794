/*
 * Turns an already created GameSession into a playable scene. Load configures the board, placement
 * rules and gun from the level definition, and builds inventory cards and enemy spawners. It can
 * spawn the first wave, and it then subscribes to placement, health and inventory events to keep
 * the session in sync. Spawners are created under one runtime root, and Dispose destroys that root
 * and removes the subscriptions. Load runs at most once and throws once the loader is disposed.
 */
using System;
using System.Collections.Generic;
using Client.Gameplay.Combat;
using Client.Gameplay.LaserSystem;
using RalriLio.Battlefield;
using RalriLio.Battlefield.Placement;
using RalriLio.Game.Configuration;
using RalriLio.Game.Configuration.Runtime;
using UnityEngine;
using VContainer;
using Object = UnityEngine.Object;

namespace RalriLio.Battle.Levels
{
    /// <summary>
    /// Приводит уже созданный GameSession в запускаемое состояние на сцене.
    /// </summary>
    public sealed class LevelLoader : IDisposable
    {
        private readonly GameSession _session;
        private readonly IsometricBattlefield _battlefield;
        private readonly PreparationPlacementController _placement;
        private readonly Gun _gun;
        private readonly PlayerHealth _playerHealth;
        private readonly LevelProgressController _levelProgress;
        /// <summary>
        /// Null when the level has no spawners; SpawnEnemiesForTurn then does nothing.
        /// </summary>
        private Transform _runtimeSpawnersRoot;
        private bool _isLoaded;
        private bool _isDisposed;

        [Inject]
        public LevelLoader(
            GameSession session,
            IsometricBattlefield battlefield,
            PreparationPlacementController placement,
            Gun gun,
            PlayerHealth playerHealth,
            LevelProgressController levelProgress)
        {
            _session = session;
            _battlefield = battlefield;
            _placement = placement;
            _gun = gun;
            _playerHealth = playerHealth;
            _levelProgress = levelProgress;
        }

        public GameSession Session => _session;

        public void Load()
        {
            if (_isDisposed)
            {
                throw new ObjectDisposedException(nameof(LevelLoader));
            }

            // A second Load call is ignored, so cards, spawners and event handlers are never built
            // or subscribed twice.
            if (_isLoaded)
            {
                return;
            }

            LevelDefinition level = _session.LevelDefinition;
            BoardDefinition board = level.Board;
            PlacementRules placementRules = level.Rules.Placement;

            // The board is configured before spawners are placed, since their positions come from
            // _battlefield.CellToWorld.
            _battlefield.Configure(board.Columns, board.Rows, board.CellSize);
            _placement.ConfigureLevelRules(
                placementRules.SnapToGrid,
                placementRules.ConsumeInventoryOnPlacement,
                placementRules.ReservedCenterRadiusInCells);
            _gun.ApplyRules(_session.Player.Definition.LaserRules);

            BuildInventoryCards();
            BuildEnemySpawners(level.EnemySpawners, board);

            // Spawners are built and registered with _levelProgress before this call, so enemies
            // in the first wave are already counted.
            if (level.Rules.EnemyPhase.SpawnFirstWaveOnLoad)
            {
                SpawnEnemiesForTurn(1);
            }

            // Subscribed only after the initial build, so building the cards cannot trigger these
            // handlers.
            _placement.PlacementCommitted += HandlePlacementCommitted;
            _playerHealth.HealthChanged += HandleHealthChanged;
            _session.Inventory.ItemsGranted += BuildInventoryCards;
            // Copies the current health once, because HealthChanged reports only later changes.
            _session.Player.SetCurrentHealth(_playerHealth.CurrentHealth);
            _isLoaded = true;
        }

        public void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }

            _isDisposed = true;
            _placement.PlacementCommitted -= HandlePlacementCommitted;
            _playerHealth.HealthChanged -= HandleHealthChanged;
            _session.Inventory.ItemsGranted -= BuildInventoryCards;

            // Destroy is only valid in play mode, so outside it the root is just dropped.
            if (_runtimeSpawnersRoot != null && Application.isPlaying)
            {
                UnityEngine.Object.Destroy(_runtimeSpawnersRoot.gameObject);
            }

            _runtimeSpawnersRoot = null;
        }

        private void BuildInventoryCards()
        {
            // Inactive cards are included, so cards hidden or cloned by an earlier call are found
            // and reused instead of cloned again.
            OpticalInventoryCard[] templates = UnityEngine.Object
                .FindObjectsByType<OpticalInventoryCard>(
                    FindObjectsInactive.Include,
                    FindObjectsSortMode.InstanceID);
            var stackedDefinitions = new List<OpticalPlacementDefinition>();
            IReadOnlyList<InventoryItemState> inventoryItems = _session.Inventory.Items;

            for (int itemIndex = 0; itemIndex < inventoryItems.Count; ++itemIndex)
            {
                InventoryItemState item = inventoryItems[itemIndex];
                // Consumable inventory gets one card per unit, otherwise one card per item. For
                // A×3 and B×1 this gives [A, A, A, B] when consuming and [A, B] when not.
                int slotCount = _session.Inventory.ConsumeOnPlacement
                    ? item.Amount
                    : 1;

                for (int slot = 0; slot < slotCount; ++slot)
                {
                    stackedDefinitions.Add(item.Definition);
                }
            }

            if (stackedDefinitions.Count > 0 && templates.Length == 0)
            {
                throw new InvalidOperationException(
                    "Level inventory has elements, but Core scene has no OpticalInventoryCard template.");
            }

            var cards = new List<OpticalInventoryCard>(templates);
            OpticalInventoryCard template = templates.Length > 0 ? templates[0] : null;

            // Missing cards are cloned from the first template under the same parent. With 1 card
            // and 4 entries this creates "Runtime Inventory Card 2", "3" and "4".
            while (cards.Count < stackedDefinitions.Count)
            {
                OpticalInventoryCard clone = UnityEngine.Object.Instantiate(
                    template,
                    template.transform.parent);
                clone.name = $"Runtime Inventory Card {cards.Count + 1}";
                cards.Add(clone);
            }

            // Every card is hidden first, and then only the first N are bound and shown. Surplus
            // cards stay inactive, which also covers an inventory that has shrunk since the last
            // rebuild.
            for (int index = 0; index < cards.Count; ++index)
            {
                OpticalInventoryCard card = cards[index];
                bool hasDefinition = index < stackedDefinitions.Count;
                card.gameObject.SetActive(false);

                if (hasDefinition)
                {
                    card.Bind(stackedDefinitions[index], _placement);
                    card.gameObject.SetActive(true);
                }
            }
        }

        private void BuildEnemySpawners(
            IReadOnlyList<EnemySpawnerDefinition> definitions,
            BoardDefinition board)
        {
            if (definitions == null || definitions.Count == 0)
            {
                return;
            }

            var container = new GameObject("Runtime Enemy Spawners");
            _runtimeSpawnersRoot = container.transform;
            // worldPositionStays false keeps the root at the battlefield's local origin.
            _runtimeSpawnersRoot.SetParent(_battlefield.transform, false);

            for (int index = 0; index < definitions.Count; ++index)
            {
                EnemySpawnerDefinition definition = definitions[index];

                // Null definitions and cells that fall outside the board are skipped, so one bad
                // entry does not stop the other spawners.
                if (definition == null)
                {
                    continue;
                }

                if (!definition.TryResolveCell(board, out Vector2Int gridCell))
                {
                    Debug.LogError(
                        $"Enemy spawner '{definition.Direction}' cannot resolve " +
                        "to a cell inside the configured board.");
                    continue;
                }

                var spawnerObject = new GameObject(
                    $"Enemy Spawner [{definition.Direction}]");
                Transform spawnerTransform = spawnerObject.transform;
                // World position is kept on parenting and then overwritten with the centre of the
                // resolved cell.
                spawnerTransform.SetParent(_runtimeSpawnersRoot, true);
                spawnerTransform.position = _battlefield.CellToWorld(gridCell);
                // Board rotation combined with a Z-axis turn; RotationDegrees 90 faces the spawner
                // a quarter turn from the board's own orientation.
                spawnerTransform.rotation = _battlefield.transform.rotation *
                    Quaternion.Euler(0f, 0f, definition.RotationDegrees);

                var spawner = spawnerObject.AddComponent<EnemySpawner>();
                spawner.Configure(
                    definition.Schedule,
                    _session.Configuration.Enemy,
                    definition.OffsetPerEnemy);
                // Registering here lets _levelProgress count every enemy this spawner emits.
                _levelProgress.RegisterSpawner(spawner);
            }
        }

        private void SpawnEnemiesForTurn(int turnNumber)
        {
            if (_runtimeSpawnersRoot == null)
            {
                return;
            }

            // Spawners are found again under the root instead of being kept in a list; only active
            // ones are returned.
            EnemySpawner[] spawners = _runtimeSpawnersRoot
                .GetComponentsInChildren<EnemySpawner>();
            for (int index = 0; index < spawners.Length; ++index)
            {
                spawners[index].SpawnForTurn(turnNumber);
            }
        }

        private void HandlePlacementCommitted(
            OpticalPlacementDefinition definition,
            PlacedOpticalVisual visual)
        {
            // A placement whose element is no longer in the inventory is logged, and the placement
            // itself is not undone.
            if (!_session.Inventory.TryConsume(definition))
            {
                Debug.LogError(
                    $"Placed optical element '{definition?.Id}' is absent from runtime inventory.");
            }
        }

        private void HandleHealthChanged(float currentHealth, float maxHealth)
        {
            _session.Player.SetCurrentHealth(currentHealth);
        }
    }
}
