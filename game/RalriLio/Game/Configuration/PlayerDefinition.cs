/*
 * Describes the player: maximum health and laser rules, with a content identity. MaxHealth is
 * clamped to at least 0.01 for consumers, while HasValidMaximumHealth checks the raw value for the
 * validator. Laser rules are created on first access when the serialized field is null, and
 * Initialize rejects a null laser rules argument.
 */
using System;

namespace RalriLio.Game.Configuration
{
    [Serializable]
    public sealed class PlayerDefinition : ContentDefinition
    {
        [UnityEngine.SerializeField]
        [UnityEngine.Min(0.01f)]
        private float _maxHealth = 10f;

        [UnityEngine.SerializeField]
        private LaserRules _laserRules = new LaserRules();

        public float MaxHealth => UnityEngine.Mathf.Max(0.01f, _maxHealth);

        public LaserRules LaserRules => _laserRules ?? (_laserRules = new LaserRules());

        /// <summary>
        /// Rejects zero, negative and NaN raw health; for example, a raw 0 fails here even though
        /// MaxHealth reads 0.01.
        /// </summary>
        internal bool HasValidMaximumHealth => _maxHealth > 0f && !float.IsNaN(_maxHealth);

        internal void Initialize(ContentId id, string displayName, float maxHealth, LaserRules laserRules)
        {
            InitializeIdentity(id, displayName);
            _maxHealth = maxHealth;
            _laserRules = laserRules ?? throw new ArgumentNullException(nameof(laserRules));
        }
    }
}
