/*
 * Walks a game configuration and collects every problem as a ConfigurationIssue instead of
 * stopping at the first one. Each issue carries a code, a message and a path such as
 * "Levels[2].EnemySpawners[0].Direction" that points to the faulty value. Validate checks the
 * default player, the default inventory, the default level, progression, the optical element
 * catalog, the enemy and then every level. Inventories and rewards are matched against the catalog
 * by object reference. HasErrors lets callers decide from the returned list whether the
 * configuration can be used.
 */
using System;
using System.Collections.Generic;

namespace RalriLio.Game.Configuration
{
    public static class GameConfigurationValidator
    {
        /// <summary>
        /// Returns a new list on every call. A null configuration yields exactly one issue and
        /// stops there; otherwise every section is checked even after earlier errors, so a single
        /// run reports as many problems as possible.
        /// </summary>
        public static IReadOnlyList<ConfigurationIssue> Validate(GameConfiguration configuration)
        {
            List<ConfigurationIssue> issues = new List<ConfigurationIssue>();

            if (configuration == null)
            {
                AddError(issues, ConfigurationIssueCode.MissingReference, "GameConfig", "Game configuration is missing.");
                return issues;
            }

            // Top-level defaults are checked under their own paths. ValidateLevel also checks what
            // the configuration resolves for each level, so one faulty definition can produce
            // issues under several paths.
            ValidatePlayer(configuration.DefaultPlayer, "DefaultPlayer", issues);
            ValidateInventory(
                configuration.DefaultInventory,
                "DefaultInventory",
                configuration.OpticalElements,
                issues);

            // A missing default level is reported only here; ValidateLevels skips its
            // catalog-membership check when the default level is null, so the problem is not
            // reported twice.
            if (configuration.DefaultLevel == null)
            {
                AddError(issues, ConfigurationIssueCode.MissingReference, "DefaultLevel", "Default level is missing.");
            }

            ValidateProgression(configuration.Progression, configuration.OpticalElements, issues);
            ValidateOpticalCatalog(configuration.OpticalElements, issues);
            ValidateEnemy(configuration.Enemy, issues);
            ValidateLevels(configuration, issues);

            return issues;
        }

        /// <summary>
        /// A null list counts as having no errors. The scan stops at the first Error. Because
        /// AddError always records Error severity, any non-empty list from Validate makes this
        /// return true.
        /// </summary>
        public static bool HasErrors(IReadOnlyList<ConfigurationIssue> issues)
        {
            if (issues == null)
            {
                return false;
            }

            int count = issues.Count;
            for (int i = 0; i < count; i++)
            {
                if (issues[i].Severity == ConfigurationIssueSeverity.Error)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Level content IDs must be unique across the whole catalog, because one ID set is shared
        /// by every iteration. A null or empty list adds one error and returns, which also skips
        /// the default-level membership check.
        /// </summary>
        private static void ValidateLevels(GameConfiguration configuration, ICollection<ConfigurationIssue> issues)
        {
            IReadOnlyList<LevelDefinition> levels = configuration.Levels;
            if (levels == null || levels.Count == 0)
            {
                AddError(issues, ConfigurationIssueCode.MissingReference, "Levels", "At least one level is required.");
                return;
            }

            HashSet<ContentId> ids = new HashSet<ContentId>();
            bool defaultLevelFound = false;

            int count = levels.Count;
            for (int i = 0; i < count; i++)
            {
                LevelDefinition level = levels[i];
                string path = $"Levels[{i}]";

                // Null entries are reported and skipped, so they never count as the default level
                // and never take part in ID checks.
                if (level == null)
                {
                    AddError(issues, ConfigurationIssueCode.MissingReference, path, "Level reference is missing.");
                    continue;
                }

                // Membership is decided by reference, so a different LevelDefinition object with
                // the same ID does not satisfy the default-level rule.
                if (ReferenceEquals(level, configuration.DefaultLevel))
                {
                    defaultLevelFound = true;
                }

                ValidateId(level.Id, path, ids, issues);
                ValidateLevel(configuration, level, path, issues);
            }

            if (configuration.DefaultLevel != null && !defaultLevelFound)
            {
                AddError(
                    issues,
                    ConfigurationIssueCode.MissingCatalogEntry,
                    "DefaultLevel",
                    "Default level must also be present in level catalog.");
            }
        }

        private static void ValidateLevel(
            GameConfiguration configuration,
            LevelDefinition level,
            string path,
            ICollection<ConfigurationIssue> issues)
        {
            // Board's getter creates a default board when the field is null, so in practice this
            // reports only boards whose raw values fail IsValid.
            if (level.Board == null || !level.Board.IsValid)
            {
                AddError(issues, ConfigurationIssueCode.InvalidValue, $"{path}.Board", "Board dimensions and cell size must be positive.");
            }

            // Each level checks the player and inventory the configuration resolves for it, not
            // only the level's own overrides.
            ValidatePlayer(configuration.ResolvePlayer(level), $"{path}.Player", issues);
            ValidateInventory(
                configuration.ResolveInventory(level),
                $"{path}.Inventory",
                configuration.OpticalElements,
                issues);

            // Rules and its three parts are created on demand by their getters, so these reads do
            // not meet null. A single combined error covers a failure in any of the three parts.
            if (!level.Rules.Placement.IsValid ||
                !level.Rules.EnemyPhase.IsValid ||
                !level.Rules.Victory.IsValid)
            {
                AddError(issues, ConfigurationIssueCode.InvalidValue, $"{path}.Rules", "Level rules contain invalid values.");
            }

            IReadOnlyList<EnemySpawnerDefinition> spawners = level.EnemySpawners;
            // The direction set is created per level, so two levels may both use the same
            // direction, but two spawners within one level may not.
            HashSet<EnemySpawnerDirection> directions = new HashSet<EnemySpawnerDirection>();

            int spawnerCount = spawners.Count;
            for (int i = 0; i < spawnerCount; i++)
            {
                EnemySpawnerDefinition spawner = spawners[i];
                string spawnerPath = $"{path}.EnemySpawners[{i}]";

                if (spawner == null)
                {
                    AddError(issues, ConfigurationIssueCode.MissingReference, spawnerPath, "Spawner definition is missing.");
                    continue;
                }

                // An undefined direction is reported, left out of the duplicate check, and also
                // excluded from the bounds check below.
                bool directionDefined = Enum.IsDefined(typeof(EnemySpawnerDirection), spawner.Direction);
                if (!directionDefined)
                {
                    AddError(issues, ConfigurationIssueCode.InvalidValue, $"{spawnerPath}.Direction", $"Spawner direction value '{(int)spawner.Direction}' is invalid.");
                }
                else if (!directions.Add(spawner.Direction))
                {
                    AddError(issues, ConfigurationIssueCode.DuplicateDirection, $"{spawnerPath}.Direction", $"Duplicate spawner direction '{spawner.Direction}'.");
                }

                // The bounds check runs only when the distance itself is valid. Because
                // TryResolveCell also fails on an invalid board, a level with a bad board gets an
                // OutOfBounds issue for each spawner with a defined direction and a valid
                // distance, in addition to the board error.
                if (!spawner.HasValidDistance)
                {
                    AddError(issues, ConfigurationIssueCode.InvalidValue, $"{spawnerPath}.DistanceFromCenter", "Spawner distance from center must be finite and greater than zero.");
                }
                else if (directionDefined && !spawner.TryResolveCell(level.Board, out _))
                {
                    AddError(
                        issues,
                        ConfigurationIssueCode.OutOfBounds,
                        $"{spawnerPath}.DistanceFromCenter",
                        $"Spawner direction '{spawner.Direction}' at distance " +
                        $"{spawner.DistanceFromCenter} resolves outside board bounds.");
                }

                // The schedule is checked whatever the outcome of the direction and distance
                // checks above.
                ValidateSchedule(spawner.Schedule, spawnerPath, issues);
            }
        }

        /// <summary>
        /// A null schedule and an empty schedule each add one issue and stop. Otherwise every entry
        /// is checked, and null entries are reported separately from entries whose IsValid fails.
        /// </summary>
        private static void ValidateSchedule(
            Client.Gameplay.Combat.EnemySpawnSchedule schedule,
            string path,
            ICollection<ConfigurationIssue> issues)
        {
            if (schedule == null)
            {
                AddError(issues, ConfigurationIssueCode.MissingReference, $"{path}.Schedule", "Enemy spawn schedule is missing.");
                return;
            }

            IReadOnlyList<Client.Gameplay.Combat.EnemySpawnEntry> entries = schedule.Entries;
            if (entries.Count == 0)
            {
                AddError(issues, ConfigurationIssueCode.InvalidValue, $"{path}.Schedule", "Enemy spawn schedule must contain at least one entry.");
                return;
            }

            int count = entries.Count;
            for (int i = 0; i < count; i++)
            {
                Client.Gameplay.Combat.EnemySpawnEntry entry = entries[i];
                string entryPath = $"{path}.Schedule.Entries[{i}]";

                if (entry == null)
                {
                    AddError(issues, ConfigurationIssueCode.MissingReference, entryPath, "Enemy spawn entry is missing.");
                    continue;
                }

                if (!entry.IsValid)
                {
                    AddError(issues, ConfigurationIssueCode.InvalidValue, entryPath, "Spawn turn must be greater than zero and count cannot be negative.");
                }
            }
        }

        /// <summary>
        /// A null player stops after one issue. The ID check and the value check are independent,
        /// so one player can add two issues under the same path.
        /// </summary>
        private static void ValidatePlayer(PlayerDefinition player, string path, ICollection<ConfigurationIssue> issues)
        {
            if (player == null)
            {
                AddError(issues, ConfigurationIssueCode.MissingReference, path, "Player definition is missing.");
                return;
            }

            if (!player.Id.IsValid)
            {
                AddError(issues, ConfigurationIssueCode.InvalidId, path, "Player ID is empty.");
            }

            if (!player.HasValidMaximumHealth || !player.LaserRules.IsValid)
            {
                AddError(issues, ConfigurationIssueCode.InvalidValue, path, "Player health or laser rules contain invalid values.");
            }
        }

        /// <summary>
        /// A null inventory stops after one issue. Entries with a missing element are reported and
        /// skip the remaining checks. Any other entry is checked for amount, repetition within this
        /// inventory and presence in the catalog, and each failure adds its own issue.
        /// </summary>
        private static void ValidateInventory(
            InventoryDefinition inventory,
            string path,
            IReadOnlyList<Battlefield.Placement.OpticalPlacementDefinition> opticalCatalog,
            ICollection<ConfigurationIssue> issues)
        {
            if (inventory == null)
            {
                AddError(issues, ConfigurationIssueCode.MissingReference, path, "Inventory definition is missing.");
                return;
            }

            if (!inventory.Id.IsValid)
            {
                AddError(issues, ConfigurationIssueCode.InvalidId, path, "Inventory ID is empty.");
            }

            IReadOnlyList<InventoryEntry> entries = inventory.Entries;
            HashSet<Battlefield.Placement.OpticalPlacementDefinition> elements =
                new HashSet<Battlefield.Placement.OpticalPlacementDefinition>();

            int count = entries.Count;
            for (int i = 0; i < count; i++)
            {
                InventoryEntry entry = entries[i];
                string entryPath = $"{path}.Entries[{i}]";
                if (entry == null || entry.Element == null)
                {
                    AddError(issues, ConfigurationIssueCode.MissingReference, entryPath, "Optical element is missing.");
                    continue;
                }

                if (!entry.HasValidAmount)
                {
                    AddError(issues, ConfigurationIssueCode.InvalidValue, entryPath, "Inventory amount must be greater than zero.");
                }

                if (!elements.Add(entry.Element))
                {
                    AddError(issues, ConfigurationIssueCode.DuplicateId, entryPath, $"Optical element '{entry.Element.Id}' appears more than once.");
                }

                // The catalog test is by reference, so an element object that is not the exact
                // instance listed in OpticalElements is reported even if its ID matches one there.
                if (!ContainsReference(opticalCatalog, entry.Element))
                {
                    AddError(issues, ConfigurationIssueCode.MissingCatalogEntry, entryPath, $"Optical element '{entry.Element.Id}' is absent from catalog.");
                }
            }
        }

        /// <summary>
        /// IDs are compared ordinally, so "Mirror" and "mirror" are distinct. Whitespace-only IDs
        /// count as empty and are kept out of the set. On a duplicate, the later index is the one
        /// reported. The prefab check runs even when the ID is bad.
        /// </summary>
        private static void ValidateOpticalCatalog(
            IReadOnlyList<Battlefield.Placement.OpticalPlacementDefinition> definitions,
            ICollection<ConfigurationIssue> issues)
        {
            HashSet<string> ids = new HashSet<string>(StringComparer.Ordinal);

            int count = definitions.Count;
            for (int i = 0; i < count; i++)
            {
                Battlefield.Placement.OpticalPlacementDefinition definition = definitions[i];
                string path = $"OpticalElements[{i}]";

                if (definition == null)
                {
                    AddError(issues, ConfigurationIssueCode.MissingReference, path, "Optical element is missing.");
                    continue;
                }

                if (string.IsNullOrWhiteSpace(definition.Id))
                {
                    AddError(issues, ConfigurationIssueCode.InvalidId, path, "Optical element ID is empty.");
                }
                else if (!ids.Add(definition.Id))
                {
                    AddError(issues, ConfigurationIssueCode.DuplicateId, path, $"Duplicate optical element ID '{definition.Id}'.");
                }

                if (definition.WorldPrefab == null)
                {
                    AddError(issues, ConfigurationIssueCode.MissingReference, path, "Optical element world prefab is missing.");
                }
            }
        }

        /// <summary>
        /// The missing-prefab and missing-component errors cannot both appear, because the
        /// component check requires a prefab. Stats and animation are checked whether or not the
        /// prefab exists.
        /// </summary>
        private static void ValidateEnemy(Client.Gameplay.Combat.EnemyDefinition definition, ICollection<ConfigurationIssue> issues)
        {
            if (definition == null)
            {
                AddError(issues, ConfigurationIssueCode.MissingReference, "Enemy", "Enemy definition is missing.");
                return;
            }

            if (definition.Prefab == null)
            {
                AddError(issues, ConfigurationIssueCode.MissingReference, "Enemy", "Enemy prefab is missing.");
            }

            // GetComponent looks only on the prefab's root object, so components on child objects
            // do not satisfy this check.
            if (definition.Prefab != null &&
                (definition.Prefab.GetComponent<UnityEngine.Collider2D>() == null ||
                 definition.Prefab.GetComponent<UnityEngine.SpriteRenderer>() == null))
            {
                AddError(issues, ConfigurationIssueCode.MissingReference, "Enemy", "Enemy prefab requires Collider2D and SpriteRenderer components.");
            }

            if (!definition.Stats.IsValid || !definition.HasValidAnimation)
            {
                AddError(issues, ConfigurationIssueCode.InvalidValue, "Enemy", "Enemy stats or animation settings contain invalid values.");
            }
        }

        /// <summary>
        /// Null or invalid progression rules, or an empty reward list, add one issue and stop. A
        /// reward with no granted entries is reported and skipped. Duplicate detection is per
        /// reward, because the set is rebuilt for each reward, so the same element may appear in
        /// different rewards.
        /// </summary>
        private static void ValidateProgression(
            ProgressionRules progression,
            IReadOnlyList<Battlefield.Placement.OpticalPlacementDefinition> opticalCatalog,
            ICollection<ConfigurationIssue> issues)
        {
            if (progression == null || !progression.IsValid)
            {
                AddError(issues, ConfigurationIssueCode.InvalidValue, "Progression", "Progression thresholds and reward choice count must be positive.");
                return;
            }

            IReadOnlyList<LevelUpReward> rewards = progression.LevelUpRewards;
            if (rewards.Count == 0)
            {
                AddError(issues, ConfigurationIssueCode.MissingReference, "Progression.LevelUpRewards", "At least one level-up reward must be configured.");
                return;
            }

            int rewardCount = rewards.Count;
            for (int rewardIndex = 0; rewardIndex < rewardCount; rewardIndex++)
            {
                LevelUpReward reward = rewards[rewardIndex];
                string path = $"Progression.LevelUpRewards[{rewardIndex}]";
                if (reward == null)
                {
                    AddError(issues, ConfigurationIssueCode.MissingReference, path, "Level-up reward is missing.");
                    continue;
                }

                IReadOnlyList<InventoryEntry> grantedEntries = reward.InventoryEntries;
                if (grantedEntries.Count == 0)
                {
                    AddError(issues, ConfigurationIssueCode.InvalidValue, path, "Level-up reward must grant at least one inventory item.");
                    continue;
                }

                HashSet<Battlefield.Placement.OpticalPlacementDefinition> rewardElements =
                    new HashSet<Battlefield.Placement.OpticalPlacementDefinition>();

                int grantCount = grantedEntries.Count;
                for (int grantIndex = 0; grantIndex < grantCount; grantIndex++)
                {
                    InventoryEntry grantedEntry = grantedEntries[grantIndex];
                    string grantPath = $"{path}.InventoryEntries[{grantIndex}]";
                    if (grantedEntry == null || grantedEntry.Element == null)
                    {
                        AddError(issues, ConfigurationIssueCode.MissingReference, grantPath, "Reward optical element is missing.");
                        continue;
                    }

                    if (!grantedEntry.HasValidAmount)
                    {
                        AddError(issues, ConfigurationIssueCode.InvalidValue, grantPath, "Reward amount must be greater than zero.");
                    }

                    if (!rewardElements.Add(grantedEntry.Element))
                    {
                        AddError(issues, ConfigurationIssueCode.DuplicateId, grantPath, $"Optical element '{grantedEntry.Element.Id}' appears more than once in reward.");
                    }

                    if (!ContainsReference(opticalCatalog, grantedEntry.Element))
                    {
                        AddError(issues, ConfigurationIssueCode.MissingCatalogEntry, grantPath, $"Reward optical element '{grantedEntry.Element.Id}' is absent from catalog.");
                    }
                }
            }
        }

        /// <summary>
        /// An invalid ID is reported and not added to the set, so two levels with empty IDs give
        /// two InvalidId issues rather than a DuplicateId.
        /// </summary>
        private static void ValidateId(
            ContentId id,
            string path,
            ISet<ContentId> ids,
            ICollection<ConfigurationIssue> issues)
        {
            if (!id.IsValid)
            {
                AddError(issues, ConfigurationIssueCode.InvalidId, path, "Content ID is empty.");
                return;
            }

            if (!ids.Add(id))
            {
                AddError(issues, ConfigurationIssueCode.DuplicateId, path, $"Duplicate content ID '{id}'.");
            }
        }

        /// <summary>
        /// A linear scan by object identity that ignores any Equals override; each call costs time
        /// proportional to the catalog size.
        /// </summary>
        private static bool ContainsReference<T>(IReadOnlyList<T> values, T expected) where T : class
        {
            int count = values.Count;
            for (int i = 0; i < count; i++)
            {
                if (ReferenceEquals(values[i], expected))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The only place this class creates issues, and it always records Error severity.
        /// </summary>
        private static void AddError(
            ICollection<ConfigurationIssue> issues,
            ConfigurationIssueCode code,
            string path,
            string message)
        {
            issues.Add(new ConfigurationIssue(ConfigurationIssueSeverity.Error, code, path, message));
        }
    }
}
