using System;
using MoreMountains.Feedbacks;
using UnityEngine;

namespace Client.Gameplay.Combat
{
    [DisallowMultipleComponent]
    [RequireComponent(typeof(Collider2D))]
    [RequireComponent(typeof(SpriteRenderer))]
    [RequireComponent(typeof(EnemySpriteAnimator))]
    public sealed class Enemy : MonoBehaviour
    {
        [SerializeField] private SpriteRenderer _spriteRenderer;
        [SerializeField] private EnemySpriteAnimator _spriteAnimator;
        [SerializeField, Tooltip("Tint while the preparation laser preview touches the enemy.")]
        private Color _preparationLaserColor = new(1f, 0.5f, 0.5f, 1f);
        [SerializeField, Tooltip("Played when the enemy starts moving.")] private MMF_Player _movementFeedback;

        private Color _idleColor;
        private bool _isInPreparationLaser;
        private bool _isRemoved;

        public EnemyStats Stats { get; private set; }
        public float CurrentHealth { get; private set; }
        public bool IsAlive => !_isRemoved && CurrentHealth > 0f;

        public event Action<Enemy, EnemyRemovalReason> Removed;

        private void Awake()
        {
            ResolveReferences();
        }

        public void Configure(EnemyDefinition definition)
        {
            if (definition == null)
                throw new ArgumentNullException(nameof(definition));

            ResolveReferences();
            Stats = definition.Stats;
            CurrentHealth = Stats.MaxHealth;
            _isRemoved = false;
            if (definition.HasValidAnimation)
                _spriteAnimator.Configure(definition.AnimationFrames, definition.FramesPerSecond);
        }

        public void TakeLaserDamage(float damage)
        {
            if (!IsAlive || damage <= 0f || float.IsNaN(damage))
                return;

            CurrentHealth = Mathf.Max(0f, CurrentHealth - damage);
            if (CurrentHealth <= 0f)
                Remove(EnemyRemovalReason.Destroyed);
        }

        public void ResolveBaseContact()
        {
            if (IsAlive && Stats.BaseContactBehavior == EnemyBaseContactBehavior.DespawnAfterAttack)
                Remove(EnemyRemovalReason.ReachedBase);
        }

        // The enemy keeps its spawner's rotation, so the step is read along its own right, not world x; a part
        // below a thousandth of the step is the rotation's rounding, not a turn.
        public void FaceDirection(Vector2 direction)
        {
            float alongRight = Vector2.Dot(direction, transform.right);
            if (Mathf.Abs(alongRight) > direction.magnitude * 0.001f)
                _spriteRenderer.flipX = alongRight < 0f;
        }

        public void PlayMovementFeedback()
        {
            if (_movementFeedback != null)
                _movementFeedback.PlayFeedbacks(transform.position);
        }

        public void EnterPreparationLaser()
        {
            if (_isInPreparationLaser)
                return;

            _isInPreparationLaser = true;
            _idleColor = _spriteRenderer.color;
            _spriteRenderer.color = _preparationLaserColor;
        }

        public void ExitPreparationLaser()
        {
            if (!_isInPreparationLaser)
                return;

            _isInPreparationLaser = false;
            _spriteRenderer.color = _idleColor;
        }

        private void Remove(EnemyRemovalReason reason)
        {
            _isRemoved = true;
            Removed?.Invoke(this, reason);
            Destroy(gameObject);
        }

        private void ResolveReferences()
        {
            if (_spriteRenderer == null)
                _spriteRenderer = GetComponent<SpriteRenderer>();

            if (_spriteAnimator == null)
                _spriteAnimator = GetComponent<EnemySpriteAnimator>();
        }
    }
}
