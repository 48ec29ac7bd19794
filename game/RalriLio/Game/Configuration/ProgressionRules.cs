/*
 * Level-up rules: experience thresholds per level, a reward choice count, and automatic level-up
 * rewards. PlayerState calls GetRequiredExperience for the current level in a loop, and
 * GameSession calls GetRewardForLevel for each newly reached level. Both methods clamp their
 * index, so the last configured entry applies to every later level. IsValid checks the raw
 * serialized values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace RalriLio.Game.Configuration
{
    [Serializable]
    public sealed class ProgressionRules
    {
        [SerializeField]
        private List<int> _experienceThresholds = new() { 5, 10, 20 };

        [SerializeField]
        [Min(1)]
        private int _rewardChoiceCount = 3;

        [SerializeField]
        [Tooltip("Automatic inventory rewards for levels 2, 3, and so on. The last configured reward repeats for later levels.")]
        private List<LevelUpReward> _levelUpRewards = new();

        public ProgressionRules()
        {
        }

        public ProgressionRules(
            IReadOnlyList<int> experienceThresholds,
            int rewardChoiceCount)
            : this(experienceThresholds, rewardChoiceCount, Array.Empty<LevelUpReward>())
        {
        }

        public ProgressionRules(
            IReadOnlyList<int> experienceThresholds,
            int rewardChoiceCount,
            IReadOnlyList<LevelUpReward> levelUpRewards)
        {
            _experienceThresholds = experienceThresholds == null
                ? new List<int>()
                : new List<int>(experienceThresholds);
            _rewardChoiceCount = rewardChoiceCount;
            _levelUpRewards = levelUpRewards == null
                ? new List<LevelUpReward>()
                : new List<LevelUpReward>(levelUpRewards);
        }

        public static ProgressionRules Default => new();

        public IReadOnlyList<int> ExperienceThresholds => _experienceThresholds;
        /// <summary>
        /// A stored value below 1 reads as 1.
        /// </summary>
        public int RewardChoiceCount => Mathf.Max(1, _rewardChoiceCount);
        public IReadOnlyList<LevelUpReward> LevelUpRewards =>
            _levelUpRewards ??= new List<LevelUpReward>();

        public int GetRequiredExperience(int currentLevel)
        {
            // With no thresholds this returns int.MaxValue, which PlayerState.GrantExperience
            // treats as "never level up".
            if (_experienceThresholds == null || _experienceThresholds.Count == 0)
            {
                return int.MaxValue;
            }

            // Level 1 uses index 0. With the default {5, 10, 20}, level 5 clamps to index 2 and
            // needs 20. A threshold of 0 or less reads as 1, so every level-up costs at least one
            // point.
            int thresholdIndex = Mathf.Clamp(currentLevel - 1, 0, _experienceThresholds.Count - 1);
            return Mathf.Max(1, _experienceThresholds[thresholdIndex]);
        }

        public LevelUpReward GetRewardForLevel(int reachedLevel)
        {
            // Level 1 and below have no reward, and neither does a rule set with an empty reward
            // list.
            if (reachedLevel < 2 || _levelUpRewards == null || _levelUpRewards.Count == 0)
            {
                return null;
            }

            // Level 2 uses index 0. With two rewards configured, level 6 clamps to index 1, so the
            // last reward repeats.
            int rewardIndex = Mathf.Clamp(reachedLevel - 2, 0, _levelUpRewards.Count - 1);
            return _levelUpRewards[rewardIndex];
        }

        /// <summary>
        /// Only the thresholds and the choice count are checked; the reward list is not inspected.
        /// </summary>
        public bool IsValid =>
            _rewardChoiceCount >= 1 &&
            _experienceThresholds != null &&
            _experienceThresholds.Count > 0 &&
            _experienceThresholds.All(value => value > 0);
    }
}
