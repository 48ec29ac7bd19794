/*
 * Holds one enemy type's tuning values as inspector fields. Each property clamps its raw field to
 * a lower bound when read. IsValid checks the raw fields themselves and reports any that are out
 * of range, infinite, NaN, or a contact behaviour with no named member.
 */
using System;
using UnityEngine;

namespace Client.Gameplay.Combat
{
    [Serializable]
    public sealed class EnemyStats
    {
        [SerializeField, Min(0.01f)] private float _maxHealth = 3f;
        [SerializeField, Min(0f)] private float _movementDistancePerPhase = 1f;
        [SerializeField, Min(0f)] private float _attackRange = 0.5f;
        [SerializeField, Min(0f)] private float _attackDamage = 1f;
        [SerializeField, Min(0)] private int _experienceReward = 1;
        [SerializeField] private EnemyBaseContactBehavior _baseContactBehavior;

        public EnemyStats()
        {
        }

        /// <summary>
        /// Stores the values as given; an out-of-range value is clamped only when read and makes
        /// IsValid false.
        /// </summary>
        public EnemyStats(
            float maxHealth,
            float movementDistancePerPhase,
            float attackRange,
            float attackDamage,
            int experienceReward,
            EnemyBaseContactBehavior baseContactBehavior)
        {
            _maxHealth = maxHealth;
            _movementDistancePerPhase = movementDistancePerPhase;
            _attackRange = attackRange;
            _attackDamage = attackDamage;
            _experienceReward = experienceReward;
            _baseContactBehavior = baseContactBehavior;
        }

        /// <summary>
        /// Mathf.Max keeps the lower bound, so a raw -2 reads as 0.01 while +infinity passes
        /// through unchanged.
        /// </summary>
        public float MaxHealth => Mathf.Max(0.01f, _maxHealth);
        public float MovementDistancePerPhase => Mathf.Max(0f, _movementDistancePerPhase);
        public float AttackRange => Mathf.Max(0f, _attackRange);
        public float AttackDamage => Mathf.Max(0f, _attackDamage);
        public int ExperienceReward => Mathf.Max(0, _experienceReward);
        public EnemyBaseContactBehavior BaseContactBehavior => _baseContactBehavior;

        /// <summary>
        /// Reads the raw fields, not the clamped properties. A NaN fails every comparison, so it
        /// counts as invalid. Enum.IsDefined rejects an integer cast to the enum that matches no
        /// named member.
        /// </summary>
        public bool IsValid =>
            _maxHealth > 0f && !float.IsInfinity(_maxHealth) &&
            _movementDistancePerPhase >= 0f && !float.IsInfinity(_movementDistancePerPhase) &&
            _attackRange >= 0f && !float.IsInfinity(_attackRange) &&
            _attackDamage >= 0f && !float.IsInfinity(_attackDamage) &&
            _experienceReward >= 0 &&
            Enum.IsDefined(typeof(EnemyBaseContactBehavior), _baseContactBehavior);
    }
}
