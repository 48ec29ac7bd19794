/*
 * Aims a laser from a muzzle transform: it redraws a preview every frame while the preview is on,
 * and it fires shots that are either traced on the spot or captured earlier and replayed. Every
 * successful fire path ends in CompleteFire, which marks the turn as used and raises ShotFired
 * with a non-negative display duration. While limitToOneShotPerTurn is set, later shots are
 * refused until ResetForNewTurn is called. Debug keys let Space fire a timed test shot and T
 * toggle the preview, until SetDebugControlsEnabled(false) turns them off.
 */
using System;
using System.Collections;
using RalriLio.Game.Configuration;
using MoreMountains.Feedbacks;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Client.Gameplay.LaserSystem
{
    public sealed class Gun : MonoBehaviour
    {
        /// <summary>
        /// Pairs a trace from TryCaptureShot with the laser's visible duration read at capture
        /// time, so Fire(CommittedShot) replays that exact path without recomputing it from the
        /// muzzle.
        /// </summary>
        public sealed class CommittedShot
        {
            internal CommittedShot(Laser.TraceResult trace, float visibleDuration)
            {
                Trace = trace;
                VisibleDuration = visibleDuration;
            }

            internal Laser.TraceResult Trace { get; }
            public float VisibleDuration { get; }
        }

        [Header("References")]
        [SerializeField] private Transform muzzle;
        [SerializeField] private Laser laser;

        [Header("Shot")]
        [SerializeField, Tooltip("Local direction emitted by the muzzle. Right is (1, 0).")]
        private Vector2 localFireDirection = Vector2.right;
        [SerializeField] private bool limitToOneShotPerTurn = true;

        [Header("Preview")]
        [SerializeField] private bool showPreviewOnStart = true;

        [Header("Test Fire")]
        [SerializeField] private bool enableSpaceTestFire = true;
        [SerializeField, Min(0.1f)] private float testFireDuration = 2f;

        [Header("Feedbacks")]
        [SerializeField, Tooltip("Played once when the Preparation phase begins.")] private MMF_Player _preparationFeedback;

        public event Action<float> ShotFired;
        public bool PreviewEnabled { get; private set; }
        public bool HasFiredThisTurn { get; private set; }
        /// <summary>
        /// False while no Laser is resolved; otherwise true unless one-shot limiting is on and a
        /// shot has already gone out this turn.
        /// </summary>
        public bool CanFire => laser != null && (!limitToOneShotPerTurn || !HasFiredThisTurn);
        public float ShotVisibleDuration => laser != null ? laser.VisibleDuration : 0f;

        /// <summary>
        /// Starts true, so Space and T respond until SetDebugControlsEnabled(false) is called.
        /// </summary>
        private bool debugControlsEnabled = true;
        /// <summary>
        /// Non-null while a test shot is showing; Update ignores Space and T until FinishTestFire
        /// clears it.
        /// </summary>
        private Coroutine testFireRoutine;

        /// <summary>
        /// Resolves the laser itself, so it works even if Awake has not run yet; throws on null
        /// rules or when no Laser can be found.
        /// </summary>
        public void ApplyRules(LaserRules rules)
        {
            if (rules == null)
            {
                throw new ArgumentNullException(nameof(rules));
            }

            ResolveLaserReference();

            if (laser == null)
            {
                throw new InvalidOperationException("Gun has no Laser component.");
            }

            laser.ApplyRules(rules);
        }

        private void Awake()
        {
            if (muzzle == null)
            {
                // Falling back to this transform gives the direction math in Update and the Fire
                // overloads an origin.
                muzzle = transform;
            }

            ResolveLaserReference();
            PreviewEnabled = showPreviewOnStart;
        }

        private void ResolveLaserReference()
        {
            if (laser == null)
            {
                // The true argument also searches inactive children, so a Laser on a disabled
                // child is still found.
                laser = GetComponentInChildren<Laser>(true);
            }
        }

        private void Update()
        {
            if (debugControlsEnabled && Keyboard.current != null)
            {
                if (enableSpaceTestFire && Keyboard.current.spaceKey.wasPressedThisFrame && testFireRoutine == null)
                {
                    StartTestFire();
                    // Returning here skips preview drawing for this frame; StartTestFire has
                    // already turned the preview off.
                    return;
                }

                if (Keyboard.current.tKey.wasPressedThisFrame && testFireRoutine == null)
                {
                    SetPreviewEnabled(!PreviewEnabled);
                }
            }

            if (!PreviewEnabled || laser == null)
            {
                return;
            }

            // The local direction is rotated into world space by the muzzle; the preview gets
            // transform.root as the firing path does.
            var worldDirection = muzzle.TransformDirection(new Vector3(localFireDirection.x, localFireDirection.y, 0f));
            laser.DrawPreview(muzzle.position, worldDirection, transform.root);
        }

        /// <summary>
        /// Stopping the routine here means FinishTestFire never runs, so the preview stays off and
        /// HasFiredThisTurn stays set after an interrupted test shot.
        /// </summary>
        private void OnDisable()
        {
            if (testFireRoutine != null)
            {
                StopCoroutine(testFireRoutine);
                testFireRoutine = null;
            }

            if (laser != null)
            {
                laser.Clear();
            }
        }

        public bool Fire()
        {
            var worldDirection = muzzle.TransformDirection(new Vector3(localFireDirection.x, localFireDirection.y, 0f));
            return Fire(worldDirection);
        }

        public bool Fire(float visibleSeconds)
        {
            var worldDirection = muzzle.TransformDirection(new Vector3(localFireDirection.x, localFireDirection.y, 0f));
            return Fire(worldDirection, visibleSeconds);
        }

        /// <summary>
        /// Records the current aim without firing and without setting HasFiredThisTurn; returns
        /// false with a null shot when firing is blocked or the laser gives no trace.
        /// </summary>
        public bool TryCaptureShot(out CommittedShot shot)
        {
            shot = null;

            ResolveLaserReference();

            if (!CanFire)
            {
                return false;
            }

            var origin = muzzle != null ? muzzle : transform;
            var worldDirection = origin.TransformDirection(new Vector3(localFireDirection.x, localFireDirection.y, 0f));
            var trace = laser.CaptureTrace(origin.position, worldDirection, transform.root);
            if (trace == null)
            {
                return false;
            }

            shot = new CommittedShot(trace, laser.VisibleDuration);
            return true;
        }

        public bool Fire(CommittedShot shot)
        {
            // CanFire is checked again at fire time, so a captured shot is refused if another shot
            // already used the turn under the one-shot limit.
            if (!CanFire || shot?.Trace == null)
            {
                return false;
            }

            laser.Fire(shot.Trace, shot.VisibleDuration);
            CompleteFire(shot.VisibleDuration);
            return true;
        }

        public bool Fire(Vector2 worldDirection)
        {
            return Fire(worldDirection, -1f);
        }

        /// <summary>
        /// A negative visibleSeconds means use the laser's own duration. For example, Fire(2f)
        /// shows the beam for 2 seconds and reports 2, while Fire(direction) passes -1 and reports
        /// laser.VisibleDuration. A near-zero direction is refused because it cannot be normalized.
        /// </summary>
        private bool Fire(Vector2 worldDirection, float visibleSeconds)
        {
            if (!CanFire || worldDirection.sqrMagnitude < Mathf.Epsilon)
            {
                return false;
            }

            if (visibleSeconds >= 0f)
            {
                laser.Fire(muzzle.position, worldDirection.normalized, transform.root, visibleSeconds);
            }
            else
            {
                laser.Fire(muzzle.position, worldDirection.normalized, transform.root);
            }

            var displayDuration = visibleSeconds >= 0f ? visibleSeconds : laser.VisibleDuration;
            CompleteFire(displayDuration);
            return true;
        }

        private void CompleteFire(float displayDuration)
        {
            HasFiredThisTurn = true;
            // The clamp means listeners never receive a negative duration.
            ShotFired?.Invoke(Mathf.Max(0f, displayDuration));
        }

        private void StartTestFire()
        {
            var restorePreview = PreviewEnabled;
            SetPreviewEnabled(false);
            // The turn flag is cleared first so a real shot this turn cannot block the test shot;
            // if firing still fails, the preview comes back at once.
            ResetForNewTurn();

            if (!Fire(testFireDuration))
            {
                SetPreviewEnabled(restorePreview);
                return;
            }

            testFireRoutine = StartCoroutine(FinishTestFire(restorePreview));
        }

        private IEnumerator FinishTestFire(bool restorePreview)
        {
            // Real time is used, so the time scale does not stretch the wait; the flag is cleared
            // again afterwards so the test shot does not use up the turn.
            yield return new WaitForSecondsRealtime(testFireDuration);
            ResetForNewTurn();
            testFireRoutine = null;
            SetPreviewEnabled(restorePreview);
        }

        public void ResetForNewTurn()
        {
            HasFiredThisTurn = false;
        }

        public void PlayPreparationFeedback()
        {
            if (_preparationFeedback == null)
            {
                return;
            }

            // Falls back to this transform when no muzzle is set.
            var feedbackOrigin = muzzle != null ? muzzle : transform;
            _preparationFeedback.PlayFeedbacks(feedbackOrigin.position);
        }

        /// <summary>
        /// Turning the preview off clears the drawn beam; turning it on only lets Update redraw it
        /// on the next frame.
        /// </summary>
        public void SetPreviewEnabled(bool isEnabled)
        {
            PreviewEnabled = isEnabled;

            if (!PreviewEnabled && laser != null)
            {
                laser.Clear();
            }
        }

        public void SetDebugControlsEnabled(bool isEnabled)
        {
            debugControlsEnabled = isEnabled;
        }
    }
}
