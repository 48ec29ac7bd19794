/*
 * Tracks player health from a positive maximum and clamps it at zero. HealthChanged fires on each
 * accepted hit and on Reset, and Defeated fires on the hit that brings health to zero. Reset
 * restores full health, which also revives a defeated player.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;

namespace Client.Gameplay.Combat
{
    public sealed class PlayerHealth
    {
        public PlayerHealth(float maxHealth)
        {
            if (maxHealth <= 0f || float.IsNaN(maxHealth))
                throw new ArgumentOutOfRangeException(nameof(maxHealth));

            MaxHealth = maxHealth;
            CurrentHealth = maxHealth;
        }

        public float MaxHealth { get; }
        public float CurrentHealth { get; private set; }
        public bool IsAlive => CurrentHealth > 0f;

        public event Action<float, float> HealthChanged;
        public event Action Defeated;

        [PublicAPI]
        public bool TakeDamage(float damage)
        {
            // Once health is zero, further hits are rejected, so Defeated cannot fire again until
            // Reset.
            if (!IsAlive || damage <= 0f || float.IsNaN(damage))
                return false;

            CurrentHealth = Mathf.Max(0f, CurrentHealth - damage);
            HealthChanged?.Invoke(CurrentHealth, MaxHealth);
            if (!IsAlive)
                Defeated?.Invoke();

            return true;
        }

        [PublicAPI]
        public void Reset()
        {
            CurrentHealth = MaxHealth;
            HealthChanged?.Invoke(CurrentHealth, MaxHealth);
        }
    }
}
