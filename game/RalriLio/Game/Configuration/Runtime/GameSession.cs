/*
 * Bundles one play session: the configuration, the chosen level, the seed, and the mutable player,
 * inventory and level state. GrantExperience hands experience to PlayerState. It then collects the
 * automatic reward of each level gained in that call, in level order, and grants them all to the
 * inventory in one batch.
 */
using System;
using System.Collections.Generic;

namespace RalriLio.Game.Configuration.Runtime
{
    public sealed class GameSession
    {
        public GameSession(
            GameConfiguration configuration,
            LevelDefinition levelDefinition,
            int seed,
            PlayerState player,
            InventoryState inventory,
            LevelState level)
        {
            Configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
            LevelDefinition = levelDefinition ?? throw new ArgumentNullException(nameof(levelDefinition));
            // A seed of 0 becomes 1, the same rule GameSessionFactory and LevelState apply.
            Seed = seed == 0 ? 1 : seed;
            Player = player ?? throw new ArgumentNullException(nameof(player));
            Inventory = inventory ?? throw new ArgumentNullException(nameof(inventory));
            Level = level ?? throw new ArgumentNullException(nameof(level));
        }

        public GameConfiguration Configuration { get; }
        public LevelDefinition LevelDefinition { get; }
        public int Seed { get; }
        public PlayerState Player { get; }
        public InventoryState Inventory { get; }
        public LevelState Level { get; }

        public int GrantExperience(int amount)
        {
            // The level is read before granting, so the loop below can visit exactly the levels
            // gained by this call.
            int previousLevel = Player.Level;
            int levelsGained = Player.GrantExperience(amount);

            if (levelsGained == 0)
            {
                return 0;
            }

            var rewardEntries = new List<InventoryEntry>();
            // For example, going from level 1 to level 3 in one grant collects the rewards for
            // levels 2 and 3. Levels with no reward are skipped.
            for (int reachedLevel = previousLevel + 1; reachedLevel <= Player.Level; reachedLevel++)
            {
                LevelUpReward reward = Configuration.Progression.GetRewardForLevel(reachedLevel);
                if (reward == null)
                {
                    continue;
                }

                IReadOnlyList<InventoryEntry> entries = reward.InventoryEntries;
                for (int entryIndex = 0; entryIndex < entries.Count; entryIndex++)
                {
                    rewardEntries.Add(entries[entryIndex]);
                }
            }

            // A single Grant call raises ItemsGranted at most once, even when several levels were
            // gained.
            Inventory.Grant(rewardEntries);
            return levelsGained;
        }
    }
}
