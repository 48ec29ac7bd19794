/*
 * Builds valid game content for tests without asset files. Element, player, inventory, level,
 * spawner and enemy definitions are created and filled through their Initialize methods or
 * constructors. Element and enemy prefabs come from UnityHost.CreatePrefabAsset, so every call
 * adds new objects to the current host; the test classes create content after resetting it.
 * ConfigurationBuilder gathers these defaults into one GameConfiguration, and a test can replace
 * its fields, or call SetLevel, before Build reads them.
 */
using System.Collections.Generic;
using Client.Gameplay.Combat;
using RalriLio.Battlefield.Placement;
using RalriLio.Game.Configuration;
using UnityEngine;

namespace GlassDefender.Tests
{
    // Valid definitions, filled through the game's internal Initialize as Unity's loader fills the assets.
    internal static class TestContent
    {
        /// <summary>
        /// The id is passed for both of the first two values, and the kind's name in upper case as
        /// the third; for example, Prism gives "PRISM". Each call creates a new prefab named after
        /// the id.
        /// </summary>
        public static OpticalPlacementDefinition Element(string id, OpticalElementKind kind = OpticalElementKind.Mirror)
        {
            var element = ScriptableObject.CreateInstance<OpticalPlacementDefinition>();
            PlacedOpticalVisual prefab = UnityHost.CreatePrefabAsset(id).AddComponent<PlacedOpticalVisual>();
            element.Initialize(id, id, kind.ToString().ToUpperInvariant(), kind, Color.white, prefab);
            return element;
        }

        /// <summary>
        /// Defaults to a maximum health of 10 with default LaserRules.
        /// </summary>
        public static PlayerDefinition Player(string id = "player", float maxHealth = 10f)
        {
            var player = new PlayerDefinition();
            player.Initialize(new ContentId(id), id, maxHealth, new LaserRules());
            return player;
        }

        public static InventoryDefinition Inventory(string id, params InventoryEntry[] entries)
        {
            var inventory = new InventoryDefinition();
            inventory.Initialize(new ContentId(id), id, entries);
            return inventory;
        }

        /// <summary>
        /// When no spawners are given, one default Spawner is used. A null board or null rules fall
        /// back to new defaults, but a null player is passed on as null, and the fifth Initialize
        /// value is always null here.
        /// </summary>
        public static LevelDefinition Level(string id, PlayerDefinition player = null,
            BoardDefinition board = null, LevelRules rules = null, params EnemySpawnerDefinition[] spawners)
        {
            var level = new LevelDefinition();
            IReadOnlyList<EnemySpawnerDefinition> placed = spawners.Length > 0 ? spawners : new[] { Spawner() };
            level.Initialize(new ContentId(id), id, board ?? new BoardDefinition(), player, null, placed, rules ?? new LevelRules());
            return level;
        }

        // East at 4.25 lands inside the default 12x12 board.
        public static EnemySpawnerDefinition Spawner(
            EnemySpawnerDirection direction = EnemySpawnerDirection.East, float distance = 4.25f, EnemySpawnSchedule schedule = null) =>
            new EnemySpawnerDefinition(direction, distance, Vector2.zero, schedule ?? new EnemySpawnSchedule(new[] { new EnemySpawnEntry(1, 1) }));

        /// <summary>
        /// Each call creates a new Enemy prefab and a single 4x4 sprite frame; null stats fall back
        /// to a default EnemyStats.
        /// </summary>
        public static EnemyDefinition Enemy(EnemyStats stats = null)
        {
            Enemy prefab = UnityHost.CreatePrefabAsset("Enemy").AddComponent<Enemy>();
            Sprite frame = Sprite.Create(new Texture2D(4, 4), new Rect(0f, 0f, 4f, 4f), new Vector2(0.5f, 0.5f));
            return new EnemyDefinition(prefab, stats ?? new EnemyStats(), new[] { frame }, 8f);
        }
    }

    // A valid configuration whose parts a test may replace before Build.
    internal sealed class ConfigurationBuilder
    {
        public OpticalPlacementDefinition Mirror = TestContent.Element("mirror");
        public PlayerDefinition Player = TestContent.Player();
        public InventoryDefinition Inventory;
        public LevelDefinition DefaultLevel = TestContent.Level("level.1");
        public List<LevelDefinition> Levels;
        public List<OpticalPlacementDefinition> Elements;
        public ProgressionRules Progression;
        public EnemyDefinition Enemy = TestContent.Enemy();

        /// <summary>
        /// Inventory, Levels, Elements and Progression are set in the constructor because they
        /// refer to Mirror and DefaultLevel, which the field initializers have already created by
        /// then.
        /// </summary>
        public ConfigurationBuilder()
        {
            Inventory = TestContent.Inventory("inventory", new InventoryEntry(Mirror, 2));
            Levels = new List<LevelDefinition> { DefaultLevel };
            Elements = new List<OpticalPlacementDefinition> { Mirror };
            Progression = new ProgressionRules(new[] { 5, 10 }, 3, new[] { new LevelUpReward(new[] { new InventoryEntry(Mirror, 1) }) });
        }

        // Replaces the default level, which is also the catalog's only level.
        public void SetLevel(LevelDefinition level)
        {
            // Both are assigned so the default level and the catalog's first entry remain the same
            // object. Assigning DefaultLevel alone would leave the old level in Levels.
            DefaultLevel = level;
            Levels[0] = level;
        }

        /// <summary>
        /// Reads the fields when called, so changes made after construction are included. Each call
        /// creates a new GameConfiguration.
        /// </summary>
        public GameConfiguration Build()
        {
            var configuration = ScriptableObject.CreateInstance<GameConfiguration>();
            configuration.Initialize(Player, Inventory, DefaultLevel, Levels, Elements, Progression, Enemy);
            return configuration;
        }
    }
}
