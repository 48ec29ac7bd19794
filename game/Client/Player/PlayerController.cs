/*
 * Shows a fired sprite whenever the child Gun raises ShotFired, and restores the idle sprite after
 * the reported duration. The subscription follows enable and disable; disabling also cancels any
 * pending restore and shows the idle sprite at once. Separately, it plays an enemy damage feedback
 * at the player's position.
 */
using Client.Gameplay.Input;
using Client.Gameplay.LaserSystem;
using MoreMountains.Feedbacks;
using System.Collections;
using UnityEngine;

namespace Client.Player
{
    [RequireComponent(typeof(Collider2D))]
    [RequireComponent(typeof(SpriteRenderer))]
    public sealed class PlayerController : DragRotatable
    {
        [Header("Shot Animation")]
        [SerializeField] private SpriteRenderer spriteRenderer;
        [SerializeField] private Sprite firedSprite;
        [Header("Feedbacks")]
        [SerializeField, Tooltip("Played when an enemy successfully damages the player.")] private MMF_Player _enemyDamageFeedback;

        private Gun gun;
        /// <summary>
        /// Taken in Awake from the renderer's starting sprite; if it is null, restoring does
        /// nothing and the fired sprite stays.
        /// </summary>
        private Sprite idleSprite;
        private Coroutine shotAnimationRoutine;

        private void Awake()
        {
            ResolveReferences();
            idleSprite = spriteRenderer != null ? spriteRenderer.sprite : null;
        }

        private void OnEnable()
        {
            // Resolving here ensures the gun is found before subscribing; lookups only run while a
            // reference is still null.
            ResolveReferences();

            if (gun != null)
            {
                gun.ShotFired += PlayShotAnimation;
            }
        }

        protected override void OnDisable()
        {
            if (gun != null)
            {
                gun.ShotFired -= PlayShotAnimation;
            }

            StopShotAnimation();
            base.OnDisable();
        }

        public void PlayEnemyDamageFeedback()
        {
            if (_enemyDamageFeedback != null)
            {
                _enemyDamageFeedback.PlayFeedbacks(transform.position);
            }
        }

        private void ResolveReferences()
        {
            if (spriteRenderer == null)
            {
                spriteRenderer = GetComponent<SpriteRenderer>();
            }

            if (gun == null)
            {
                gun = GetComponentInChildren<Gun>(true);
            }
        }

        private void PlayShotAnimation(float duration)
        {
            if (spriteRenderer == null || firedSprite == null)
            {
                return;
            }

            // A new shot restarts the timer, so an older routine cannot switch back to idle during
            // the newer shot.
            if (shotAnimationRoutine != null)
            {
                StopCoroutine(shotAnimationRoutine);
            }

            spriteRenderer.sprite = firedSprite;
            shotAnimationRoutine = StartCoroutine(RestoreIdleSpriteAfter(duration));
        }

        private IEnumerator RestoreIdleSpriteAfter(float duration)
        {
            // A zero duration still shows the fired sprite for one frame before restoring.
            if (duration > 0f)
            {
                yield return new WaitForSecondsRealtime(duration);
            }
            else
            {
                yield return null;
            }

            RestoreIdleSprite();
            shotAnimationRoutine = null;
        }

        private void StopShotAnimation()
        {
            if (shotAnimationRoutine != null)
            {
                StopCoroutine(shotAnimationRoutine);
                shotAnimationRoutine = null;
            }

            RestoreIdleSprite();
        }

        private void RestoreIdleSprite()
        {
            if (spriteRenderer != null && idleSprite != null)
            {
                spriteRenderer.sprite = idleSprite;
            }
        }
    }
}
