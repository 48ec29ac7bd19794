/*
 * Holds one serialized schedule row: a turn number and how many enemies to spawn on it. The
 * getters clamp the stored values, so callers get a usable turn and count even when the
 * constructor was given bad ones.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;

namespace Client.Gameplay.Combat
{
    [Serializable]
    public sealed class EnemySpawnEntry
    {
        [SerializeField, Min(1)]
        private int _turnNumber = 1;
        [SerializeField, Min(0)]
        private int _count = 1;

        public EnemySpawnEntry()
        {
        }

        public EnemySpawnEntry(int turnNumber, int count)
        {
            _turnNumber = turnNumber;
            _count = count;
        }

        public int TurnNumber => Mathf.Max(1, _turnNumber);

        public int Count => Mathf.Max(0, _count);

        /// <summary>
        /// Checks the raw fields rather than the clamped getters, so new EnemySpawnEntry(0, 2)
        /// reports invalid while its TurnNumber still reads 1.
        /// </summary>
        public bool IsValid => _turnNumber > 0 && _count >= 0;
    }
}
