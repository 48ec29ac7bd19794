/*
 * Cycles a SpriteRenderer through a fixed set of frames at a steady rate, using unscaled time each
 * frame. Configure copies the frames, sets the frame duration and shows frame 0. Advance adds up
 * elapsed time, steps forward by whole frames and carries over the leftover time. The renderer is
 * looked up lazily, so Configure also works before Awake.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;

namespace Client.Gameplay.Combat
{
    [DisallowMultipleComponent]
    [RequireComponent(typeof(SpriteRenderer))]
    public sealed class EnemySpriteAnimator : MonoBehaviour
    {
        [SerializeField] private SpriteRenderer _spriteRenderer;

        private Sprite[] _frames = Array.Empty<Sprite>();
        /// <summary>
        /// Stays infinite until Configure, so dividing elapsed time by it gives zero frames.
        /// </summary>
        private float _secondsPerFrame = float.PositiveInfinity;
        private float _elapsedSeconds;

        public int CurrentFrameIndex { get; private set; }

        private void Awake()
        {
            ResolveRenderer();
        }

        private void Update()
        {
            // Unscaled time keeps the animation running while Time.timeScale is 0.
            Advance(Time.unscaledDeltaTime);
        }

        [PublicAPI]
        public void Configure(IReadOnlyList<Sprite> frames, float framesPerSecond)
        {
            _frames = CopyFrames(frames);
            // The clamp caps a frame at 100 seconds, so zero or negative fps cannot cause a
            // division by zero.
            _secondsPerFrame = 1f / Mathf.Max(0.01f, framesPerSecond);
            ResetPlayback();
        }

        [PublicAPI]
        public void Advance(float deltaSeconds)
        {
            // With fewer than two frames there is nothing to cycle. NaN, infinite or non-positive
            // deltas are rejected so the accumulator stays finite.
            if (_frames.Length < 2 || deltaSeconds <= 0f ||
                float.IsNaN(deltaSeconds) || float.IsInfinity(deltaSeconds))
            {
                return;
            }

            _elapsedSeconds += deltaSeconds;
            var elapsedFrames = Mathf.FloorToInt(_elapsedSeconds / _secondsPerFrame);
            if (elapsedFrames < 1)
                return;

            // At 0.1 s per frame, 0.25 s elapsed steps 2 frames and carries 0.05 s. The modulo
            // wraps the index back to frame 0.
            _elapsedSeconds -= elapsedFrames * _secondsPerFrame;
            CurrentFrameIndex = (CurrentFrameIndex + elapsedFrames) % _frames.Length;
            ApplyCurrentFrame();
        }

        private void ResetPlayback()
        {
            CurrentFrameIndex = 0;
            _elapsedSeconds = 0f;
            ApplyCurrentFrame();
        }

        private void ApplyCurrentFrame()
        {
            ResolveRenderer();
            if (_spriteRenderer != null && _frames.Length > 0)
                _spriteRenderer.sprite = _frames[CurrentFrameIndex];
        }

        private void ResolveRenderer()
        {
            if (_spriteRenderer == null)
                _spriteRenderer = GetComponent<SpriteRenderer>();
        }

        private static Sprite[] CopyFrames(IReadOnlyList<Sprite> frames)
        {
            if (frames == null || frames.Count == 0)
                return Array.Empty<Sprite>();

            var copy = new Sprite[frames.Count];
            for (var index = 0; index < frames.Count; index++)
                copy[index] = frames[index];

            return copy;
        }
    }
}
