/*
 * Checks that GameConfigurationValidator accepts the builder's default configuration and reports
 * each broken rule with the expected issue code and path. It also checks that GameSessionFactory
 * refuses an invalid configuration with a line-per-error message and starts a chosen level with
 * that level's player and rules. The Errors table drives one theory: each entry changes a fresh
 * builder before Build, and the test looks for its code and path among all the issues reported.
 * The paths follow configuration member names with list indexes, so the default layout (one level,
 * one mirror element, one inventory entry) decides which index each case names.
 */
using System;
using System.Collections.Generic;
using Client.Gameplay.Combat;
using RalriLio.Game.Configuration;
using RalriLio.Game.Configuration.Runtime;
using UnityEngine;
using Object = UnityEngine.Object;
using Xunit;
using static RalriLio.Game.Configuration.ConfigurationIssueCode;

namespace GlassDefender.Tests
{
    public class ConfigurationTests
    {
        /// <summary>
        /// These are the paths of the single level's single spawner and of the first level-up
        /// reward, shared by many cases in the table.
        /// </summary>
        private const string Spawner = "Levels[0].EnemySpawners[0]";
        private const string Reward = "Progression.LevelUpRewards[0]";

        // Each case breaks one rule of a valid configuration and names the error it must give.
        private static readonly Dictionary<string, (Action<ConfigurationBuilder> Break, ConfigurationIssueCode Code, string Path)> Errors = new()
        {
            ["configuration missing"] = (null, MissingReference, "GameConfig"),
            ["player missing"] = (b => b.Player = null, MissingReference, "DefaultPlayer"),
            ["player id blank"] = (b => b.Player = TestContent.Player(" "), InvalidId, "DefaultPlayer"),
            ["player health zero"] = (b => b.Player = TestContent.Player(maxHealth: 0f), InvalidValue, "DefaultPlayer"),
            ["inventory missing"] = (b => b.Inventory = null, MissingReference, "DefaultInventory"),
            ["inventory id blank"] = (b => b.Inventory = TestContent.Inventory("", new InventoryEntry(b.Mirror, 1)), InvalidId, "DefaultInventory"),
            ["inventory element missing"] = (b => Holding(b, new InventoryEntry(null, 1)), MissingReference, "DefaultInventory.Entries[0]"),
            ["inventory amount zero"] = (b => Holding(b, new InventoryEntry(b.Mirror, 0)), InvalidValue, "DefaultInventory.Entries[0]"),
            ["inventory element twice"] = (b => Holding(b, new InventoryEntry(b.Mirror, 1), new InventoryEntry(b.Mirror, 1)), DuplicateId, "DefaultInventory.Entries[1]"),
            ["inventory element off catalog"] = (b => b.Elements.Clear(), MissingCatalogEntry, "DefaultInventory.Entries[0]"),
            ["default level missing"] = (b => b.DefaultLevel = null, MissingReference, "DefaultLevel"),
            ["default level off catalog"] = (b => b.DefaultLevel = TestContent.Level("level.x"), MissingCatalogEntry, "DefaultLevel"),
            ["no level"] = (b => b.Levels.Clear(), MissingReference, "Levels"),
            ["level missing"] = (b => b.Levels.Add(null), MissingReference, "Levels[1]"),
            ["level id blank"] = (b => b.SetLevel(TestContent.Level(" ")), InvalidId, "Levels[0]"),
            ["level id twice"] = (b => b.Levels.Add(TestContent.Level(" level.1")), DuplicateId, "Levels[1]"),
            ["board empty"] = (b => b.SetLevel(TestContent.Level("l", board: new BoardDefinition(0, 12, Vector2.one))), InvalidValue, "Levels[0].Board"),
            ["rules invalid"] = (b => b.SetLevel(TestContent.Level("l", rules: new LevelRules(new PlacementRules(true, true, -1f), new(), new()))), InvalidValue, "Levels[0].Rules"),
            ["spawner missing"] = (b => Spawning(b, (EnemySpawnerDefinition)null), MissingReference, Spawner),
            ["spawner direction undefined"] = (b => Spawning(b, TestContent.Spawner((EnemySpawnerDirection)9)), InvalidValue, Spawner + ".Direction"),
            ["spawner direction twice"] = (b => Spawning(b, TestContent.Spawner(), TestContent.Spawner()), DuplicateDirection, "Levels[0].EnemySpawners[1].Direction"),
            ["spawner distance zero"] = (b => Spawning(b, TestContent.Spawner(distance: 0f)), InvalidValue, Spawner + ".DistanceFromCenter"),
            ["spawner off board"] = (b => Spawning(b, TestContent.Spawner(distance: 50f)), OutOfBounds, Spawner + ".DistanceFromCenter"),
            ["schedule missing"] = (b => Spawning(b, new EnemySpawnerDefinition(EnemySpawnerDirection.East, 4f, Vector2.zero, null)), MissingReference, Spawner + ".Schedule"),
            ["schedule empty"] = (b => Spawning(b, Scheduled()), InvalidValue, Spawner + ".Schedule"),
            ["schedule entry missing"] = (b => Spawning(b, Scheduled((EnemySpawnEntry)null)), MissingReference, Spawner + ".Schedule.Entries[0]"),
            ["schedule turn zero"] = (b => Spawning(b, Scheduled(new EnemySpawnEntry(0, 1))), InvalidValue, Spawner + ".Schedule.Entries[0]"),
            ["element missing"] = (b => b.Elements.Add(null), MissingReference, "OpticalElements[1]"),
            ["element id blank"] = (b => b.Elements.Add(TestContent.Element(" ")), InvalidId, "OpticalElements[1]"),
            ["element id twice"] = (b => b.Elements.Add(TestContent.Element("mirror")), DuplicateId, "OpticalElements[1]"),
            ["element prefab missing"] = (b => Object.DestroyImmediate(b.Mirror.WorldPrefab.gameObject), MissingReference, "OpticalElements[0]"),
            ["enemy missing"] = (b => b.Enemy = null, MissingReference, "Enemy"),
            ["enemy prefab missing"] = (b => b.Enemy = new EnemyDefinition(null, new EnemyStats(), b.Enemy.AnimationFrames, 8f), MissingReference, "Enemy"),
            ["enemy prefab without collider"] = (b => Object.DestroyImmediate(b.Enemy.Prefab.GetComponent<Collider2D>()), MissingReference, "Enemy"),
            ["enemy stats invalid"] = (b => b.Enemy = TestContent.Enemy(new EnemyStats(0f, 1f, 0.5f, 1f, 1, EnemyBaseContactBehavior.RemainAndAttack)), InvalidValue, "Enemy"),
            ["progression without threshold"] = (b => b.Progression = new ProgressionRules(Array.Empty<int>(), 3), InvalidValue, "Progression"),
            ["progression without reward"] = (b => b.Progression = new ProgressionRules(new[] { 5 }, 3), MissingReference, "Progression.LevelUpRewards"),
            ["reward missing"] = (b => b.Progression = Rewarding((LevelUpReward)null), MissingReference, Reward),
            ["reward empty"] = (b => b.Progression = Rewarding(new LevelUpReward()), InvalidValue, Reward),
            ["reward element missing"] = (b => Granting(b, new InventoryEntry(null, 1)), MissingReference, Reward + ".InventoryEntries[0]"),
            ["reward amount zero"] = (b => Granting(b, new InventoryEntry(b.Mirror, 0)), InvalidValue, Reward + ".InventoryEntries[0]"),
            ["reward element twice"] = (b => Granting(b, new InventoryEntry(b.Mirror, 1), new InventoryEntry(b.Mirror, 1)), DuplicateId, Reward + ".InventoryEntries[1]"),
            ["reward element off catalog"] = (b => Granting(b, new InventoryEntry(TestContent.Element("prism"), 1)), MissingCatalogEntry, Reward + ".InventoryEntries[0]"),
        };

        /// <summary>
        /// The theory receives only the case names and looks up each tuple itself, so every case
        /// appears under its own readable name.
        /// </summary>
        public static TheoryData<string> ErrorNames => new(Errors.Keys);

        /// <summary>
        /// xUnit creates a new instance per test, so the host resets before every case.
        /// </summary>
        public ConfigurationTests()
        {
            UnityHost.Reset();
        }

        /// <summary>
        /// This is the baseline every error case starts from; an issue here would let some cases
        /// pass on an unrelated error.
        /// </summary>
        [Fact]
        public void Validator_FindsNoIssue_InAValidConfiguration() =>
            Assert.Empty(GameConfigurationValidator.Validate(new ConfigurationBuilder().Build()));

        [Theory]
        [MemberData(nameof(ErrorNames))]
        public void Validator_ReportsEachBrokenRule_AsAnError(string name)
        {
            (Action<ConfigurationBuilder> breakRule, ConfigurationIssueCode code, string path) = Errors[name];
            var builder = new ConfigurationBuilder();
            // A null break stands for the "configuration missing" case: nothing is changed and
            // Validate receives null instead of a built configuration.
            breakRule?.Invoke(builder);

            IReadOnlyList<ConfigurationIssue> issues = GameConfigurationValidator.Validate(breakRule == null ? null : builder.Build());

            // The check uses Contains rather than equality, because one broken rule can raise
            // other issues too; for example, a null player also fails Levels[0].Player below.
            Assert.Contains(issues, issue => issue.Code == code && issue.Path == path);
            // Each listed code must count as an error for HasErrors, not merely be reported.
            Assert.True(GameConfigurationValidator.HasErrors(issues));
        }

        [Fact]
        public void GameSessionFactory_RefusesAnInvalidConfiguration_ListingEachErrorOnALine()
        {
            // Only two references are removed, but the built level takes the missing player too,
            // which gives a third error.
            var builder = new ConfigurationBuilder { Player = null, Enemy = null };

            var exception = Assert.Throws<InvalidOperationException>(() => GameSessionFactory.Create(builder.Build()));

            // The message is split on Environment.NewLine, so it is expected to join its lines
            // with that separator.
            string[] lines = exception.Message.Split(Environment.NewLine);
            Assert.Equal("Cannot create game session from invalid configuration:", lines[0]);
            Assert.Contains("Error MissingReference at DefaultPlayer: Player definition is missing.", lines);
            Assert.Contains("Error MissingReference at Levels[0].Player: Player definition is missing.", lines);
            Assert.Contains("Error MissingReference at Enemy: Enemy definition is missing.", lines);
            // The message has four lines: the header, the default player, the level's player and
            // the enemy; any extra issue from these two nulls would break this.
            Assert.Equal(4, lines.Length);
        }

        [Fact]
        public void GameSessionFactory_StartsTheChosenLevel_WithItsPlayerAndPlacementRule()
        {
            var builder = new ConfigurationBuilder();
            // These rules differ from the default in placement, and ConsumeOnPlacement is expected
            // to come out false below.
            var rules = new LevelRules(new PlacementRules(true, false, 1f), new EnemyPhaseRules(), new VictoryRules());
            // The level has its own 20-health player, so the session must take its player from the
            // chosen level and not from DefaultPlayer.
            LevelDefinition chosen = TestContent.Level("level.2", TestContent.Player("hero", 20f), rules: rules);
            builder.Levels.Add(chosen);

            // The seed is passed as 0, yet Seed is expected to read 1 below, so a zero seed is not
            // kept as given.
            GameSession session = GameSessionFactory.Create(builder.Build(), chosen, seed: 0);

            Assert.Same(chosen, session.LevelDefinition);
            Assert.Equal((20f, false, 1), (session.Player.MaxHealth, session.Inventory.ConsumeOnPlacement, session.Seed));
        }

        /// <summary>
        /// A single threshold of 5 and a single reward leave LevelUpRewards[0] as the only place
        /// where a reward issue can appear.
        /// </summary>
        private static ProgressionRules Rewarding(LevelUpReward reward) => new ProgressionRules(new[] { 5 }, 3, new[] { reward });

        /// <summary>
        /// This replaces the whole progression, so each reward case tests only the entries it
        /// passes.
        /// </summary>
        private static void Granting(ConfigurationBuilder b, params InventoryEntry[] entries) => b.Progression = Rewarding(new LevelUpReward(entries));

        /// <summary>
        /// The inventory id "i" is valid, so the only issues come from the entries passed in.
        /// </summary>
        private static void Holding(ConfigurationBuilder b, params InventoryEntry[] entries) => b.Inventory = TestContent.Inventory("i", entries);

        /// <summary>
        /// The level is replaced with one whose spawner list is the given array, so index 0 is
        /// always the spawner under test.
        /// </summary>
        private static void Spawning(ConfigurationBuilder b, params EnemySpawnerDefinition[] spawners) =>
            b.SetLevel(TestContent.Level("l", spawners: spawners));

        /// <summary>
        /// The spawner keeps its other defaults, so only the schedule can be wrong.
        /// </summary>
        private static EnemySpawnerDefinition Scheduled(params EnemySpawnEntry[] entries) =>
            TestContent.Spawner(schedule: new EnemySpawnSchedule(entries));
    }
}
