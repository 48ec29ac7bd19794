/*
 * Builds a GameSession from a configuration. It validates the configuration first and throws if
 * the validator reports errors. It then picks the override level or the configured default and
 * resolves the player and inventory definitions for that level. Last, it creates fresh player,
 * inventory and level state sharing one non-zero seed.
 */
using System;
using System.Linq;

namespace RalriLio.Game.Configuration.Runtime
{
    public static class GameSessionFactory
    {
        public static GameSession Create(
            GameConfiguration configuration,
            LevelDefinition levelOverride = null,
            int seed = 1)
        {
            var issues = GameConfigurationValidator.Validate(configuration);

            if (GameConfigurationValidator.HasErrors(issues))
            {
                // Only error-severity issues go into the message, one per line, formatted by
                // ConfigurationIssue.ToString; warnings are left out.
                string summary = string.Join(
                    Environment.NewLine,
                    issues.Where(issue => issue.Severity == ConfigurationIssueSeverity.Error));

                throw new InvalidOperationException(
                    "Cannot create game session from invalid configuration:" +
                    Environment.NewLine +
                    summary);
            }

            LevelDefinition level = levelOverride ?? configuration.DefaultLevel;
            if (level == null)
            {
                throw new InvalidOperationException("No level was selected.");
            }

            PlayerDefinition player = configuration.ResolvePlayer(level);
            InventoryDefinition inventory = configuration.ResolveInventory(level);
            // Passed into InventoryState, where it decides whether TryConsume actually lowers an
            // item's amount.
            bool consumeOnPlacement = level.Rules.Placement.ConsumeInventoryOnPlacement;

            // Zero becomes 1 so the session and level state store the same seed.
            int resolvedSeed = seed == 0 ? 1 : seed;
            var playerState = new PlayerState(player, configuration.Progression);
            var inventoryState = new InventoryState(inventory.Entries, consumeOnPlacement);
            var levelState = new LevelState(level.Id, resolvedSeed);

            return new GameSession(
                configuration,
                level,
                resolvedSeed,
                playerState,
                inventoryState,
                levelState);
        }
    }
}
