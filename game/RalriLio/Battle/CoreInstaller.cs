/*
 * Builds the dependency container for a battle scene from a GameConfiguration asset. It first
 * resolves an optional level override, creates the game session for that level and the run seed,
 * and derives enemy phase settings from the level's rules. It then registers those objects, the
 * scene components the battle needs, the singleton phase and level services, and two entry points.
 * CoreStartup is one of those entry points, and it starts the battle once the container is built.
 */
using Client.Gameplay.Combat;
using Client.Gameplay.Input;
using Client.Gameplay.LaserSystem;
using Client.Player;
using RalriLio.Battle.Levels;
using RalriLio.Battle.Turns;
using RalriLio.Battlefield;
using RalriLio.Battlefield.Placement;
using RalriLio.Game.Configuration;
using RalriLio.Game.Configuration.Runtime;
using UnityEngine;
using VContainer;
using VContainer.Unity;

namespace RalriLio.Battle
{
    internal class CoreInstaller : LifetimeScope
    {
        [SerializeField]
        private CoreSceneView _sceneView;

        [Header("Level Configuration")]
        [SerializeField]
        private GameConfiguration _gameConfiguration;

        /// <summary>
        /// Empty or whitespace means no override. Any other value must name a level in
        /// _gameConfiguration, or Configure throws.
        /// </summary>
        [SerializeField]
        private string _levelOverrideId;

        /// <summary>
        /// Used only when the level's rules have no enemy phase section; otherwise settings built
        /// from those rules replace it.
        /// </summary>
        [SerializeField]
        private EnemyPhaseSettings _enemyPhaseSettings = new();

        [SerializeField]
        private int _runSeed = 1;

        protected override void Configure(IContainerBuilder builder)
        {
            // Checked first because the override lookup, the session and the registrations all
            // read from this asset.
            if (_gameConfiguration == null)
            {
                throw new System.InvalidOperationException(
                    "CoreInstaller requires a GameConfiguration asset.");
            }

            // Null when no override id is set, and that null is what GameSessionFactory.Create
            // receives as the level.
            var levelDefinition = ResolveLevelOverride();
            var gameSession = GameSessionFactory.Create(
                _gameConfiguration,
                levelDefinition,
                _runSeed);
            var enemyPhaseSettings = CreateEnemyPhaseSettings(gameSession);

            builder.RegisterInstance(_sceneView);
            builder.RegisterInstance(_gameConfiguration);
            builder.RegisterInstance(gameSession);
            builder.RegisterInstance(enemyPhaseSettings);
            // Health starts at the session player's max health; CoreStartup resets it again before
            // the level loads.
            builder.RegisterInstance(new PlayerHealth(gameSession.Player.MaxHealth));

            // These components are looked up in the scene hierarchy rather than created, so they
            // must already be in the scene.
            builder.RegisterComponentInHierarchy<IsometricBattlefield>();
            builder.RegisterComponentInHierarchy<PreparationPlacementController>();
            builder.RegisterComponentInHierarchy<DragRotationController>();
            builder.RegisterComponentInHierarchy<Gun>();
            builder.RegisterComponentInHierarchy<PlayerController>();

            // Exposed only through its interfaces, which is why CoreStartup and the other services
            // depend on IBattleTurnSystem and not on the class.
            builder.Register<BattleTurnSystem>(Lifetime.Singleton).AsImplementedInterfaces();
            builder.Register<PreparationPhaseInteractionCoordinator>(Lifetime.Singleton);
            builder.Register<PreparationPhaseController>(Lifetime.Singleton);
            builder.Register<LaserPhaseController>(Lifetime.Singleton);
            builder.Register<ResolutionPhaseController>(Lifetime.Singleton);
            builder.Register<EnemyPhaseController>(Lifetime.Singleton);
            builder.Register<BattleTurnFlowController>(Lifetime.Singleton);
            builder.Register<LevelProgressController>(Lifetime.Singleton);
            builder.Register<LevelLoader>(Lifetime.Singleton);

            // Entry points are built and started by VContainer after registration; CoreStartup's
            // Initialize runs the startup sequence.
            builder.RegisterEntryPoint<BattleTurnPresenter>();
            builder.RegisterEntryPoint<CoreStartup>();
        }

        private EnemyPhaseSettings CreateEnemyPhaseSettings(GameSession session)
        {
            EnemyPhaseRules rules = session.LevelDefinition.Rules.EnemyPhase;

            if (rules == null)
            {
                // Falls back to a default instance if the serialized field is null.
                return _enemyPhaseSettings ?? new EnemyPhaseSettings();
            }

            // Only BeforeActions maps to BeforeActions; every other level timing value becomes
            // AfterActions.
            var spawnTiming = rules.SpawnTiming == LevelEnemySpawnTiming.BeforeActions
                ? EnemySpawnTiming.BeforeActions
                : EnemySpawnTiming.AfterActions;

            // Health here is the session player's max health, not a value from the serialized
            // fallback.
            return new EnemyPhaseSettings(
                session.Player.MaxHealth,
                rules.MovementDurationSeconds,
                rules.DelayBetweenAttacksSeconds,
                spawnTiming,
                rules.SpawnFirstWaveOnLoad);
        }

        private LevelDefinition ResolveLevelOverride()
        {
            if (string.IsNullOrWhiteSpace(_levelOverrideId))
            {
                return null;
            }

            if (_gameConfiguration.TryGetLevel(
                new ContentId(_levelOverrideId),
                out LevelDefinition levelDefinition))
            {
                return levelDefinition;
            }

            // An id that is set but not found fails the scene setup instead of silently loading
            // the default level.
            throw new System.InvalidOperationException(
                $"Unknown level override '{_levelOverrideId}'.");
        }
    }
}
