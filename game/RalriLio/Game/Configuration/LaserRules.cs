/*
 * Serializable laser limits edited in the Unity Inspector, where the Min attributes hold each
 * field at a lower bound. Values passed to the constructor skip those attributes, so each public
 * property clamps again to the same bound. IsValid reads the raw fields instead, so a validator
 * can still report bad input that the properties would hide.
 */
using System;
using UnityEngine;

namespace RalriLio.Game.Configuration
{
    [Serializable]
    public sealed class LaserRules
    {
        [SerializeField]
        [Min(0.01f)]
        private float _maximumDistance = 50.0f;

        [SerializeField]
        [Min(0)]
        private int _maximumInteractionsPerBeam = 16;

        [SerializeField]
        [Min(1)]
        private int _maximumBeamPaths = 32;

        [SerializeField]
        [Min(0.0001f)]
        private float _surfaceOffset = 0.01f;

        [SerializeField]
        [Min(0.0f)]
        private float _damage = 1.0f;

        public LaserRules()
        {
        }

        public LaserRules(
            float maximumDistance,
            int maximumInteractionsPerBeam,
            int maximumBeamPaths,
            float surfaceOffset,
            float damage)
        {
            _maximumDistance = maximumDistance;
            _maximumInteractionsPerBeam = maximumInteractionsPerBeam;
            _maximumBeamPaths = maximumBeamPaths;
            _surfaceOffset = surfaceOffset;
            _damage = damage;
        }

        /// <summary>
        /// Returns a new instance on each read, so changing one caller's default never affects
        /// another's.
        /// </summary>
        public static LaserRules Default => new();

        /// <summary>
        /// For example, a constructor value of -5 reads back as 0.01 here while IsValid reports
        /// false.
        /// </summary>
        public float MaximumDistance => Mathf.Max(0.01f, _maximumDistance);
        public int MaximumInteractionsPerBeam => Mathf.Max(0, _maximumInteractionsPerBeam);
        public int MaximumBeamPaths => Mathf.Max(1, _maximumBeamPaths);
        public float SurfaceOffset => Mathf.Max(0.0001f, _surfaceOffset);
        public float Damage => Mathf.Max(0.0f, _damage);

        /// <summary>
        /// Checks the raw fields, not the clamped properties, so out-of-range stored values are
        /// caught even though the getters would correct them.
        /// </summary>
        public bool IsValid =>
            _maximumDistance > 0.0f &&
            !float.IsNaN(_maximumDistance) &&
            _maximumInteractionsPerBeam >= 0 &&
            _maximumBeamPaths > 0 &&
            _surfaceOffset > 0.0f &&
            !float.IsNaN(_surfaceOffset) &&
            _damage >= 0.0f &&
            !float.IsNaN(_damage);
    }
}
