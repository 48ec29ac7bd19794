/*
 * Player health and progression for a session. Health starts at the definition's maximum and stays
 * between zero and that maximum. Experience builds toward the thresholds in ProgressionRules, and
 * GrantExperience can raise several levels in one call while keeping the leftover points.
 */
using System;
using UnityEngine;

namespace RalriLio.Game.Configuration.Runtime
{
    public sealed class PlayerState
    {
        private readonly ProgressionRules _progression;

        public PlayerState(PlayerDefinition definition, ProgressionRules progression)
        {
            Definition = definition ?? throw new ArgumentNullException(nameof(definition));
            _progression = progression ?? throw new ArgumentNullException(nameof(progression));
            MaxHealth = definition.MaxHealth;
            CurrentHealth = MaxHealth;
            Level = 1;
        }

        public PlayerDefinition Definition { get; }
        public float MaxHealth { get; }
        public float CurrentHealth { get; private set; }
        public int Level { get; private set; }
        public int Experience { get; private set; }
        public bool IsAlive => CurrentHealth > 0.0f;

        public void SetCurrentHealth(float value)
        {
            // NaN is rejected because it would pass through the clamp unchanged.
            if (float.IsNaN(value))
            {
                throw new ArgumentOutOfRangeException(nameof(value));
            }

            CurrentHealth = Mathf.Clamp(value, 0.0f, MaxHealth);
        }

        public int GrantExperience(int amount)
        {
            // Zero or negative amounts change nothing and report no levels gained.
            if (amount <= 0)
            {
                return 0;
            }

            Experience += amount;
            int levelsGained = 0;

            // With thresholds {5, 10, 20} at level 1, granting 17 reaches level 2 with 12 points
            // left, then level 3 with 2 left, and returns 2.
            while (true)
            {
                int required = _progression.GetRequiredExperience(Level);
                // int.MaxValue means no thresholds, so no level is gained. Since each threshold
                // reads as at least 1, the loop always ends.
                if (required == int.MaxValue || Experience < required)
                {
                    break;
                }

                Experience -= required;
                Level++;
                levelsGained++;
            }

            return levelsGained;
        }
    }
}
