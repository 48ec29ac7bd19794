using System;
using System.Collections.Generic;
using UnityEngine;

namespace Client.Gameplay.Combat
{
    [Serializable]
    public sealed class EnemyDefinition
    {
        [SerializeField] private Enemy _prefab;
        [SerializeField] private EnemyStats _stats = new();
        [SerializeField] private List<Sprite> _animationFrames = new();
        [SerializeField, Min(0.01f)] private float _framesPerSecond = 8f;

        public EnemyDefinition()
        {
        }

        public EnemyDefinition(
            Enemy prefab,
            EnemyStats stats,
            IReadOnlyList<Sprite> animationFrames,
            float framesPerSecond)
        {
            _prefab = prefab;
            _stats = stats ?? throw new ArgumentNullException(nameof(stats));
            _animationFrames = animationFrames == null ? new() : new(animationFrames);
            _framesPerSecond = framesPerSecond;
        }

        public Enemy Prefab => _prefab;
        public EnemyStats Stats => _stats ??= new();
        public IReadOnlyList<Sprite> AnimationFrames => _animationFrames ??= new();
        public float FramesPerSecond => Mathf.Max(0.01f, _framesPerSecond);

        public bool HasValidAnimation =>
            _animationFrames != null &&
            _animationFrames.Count > 0 &&
            _animationFrames.TrueForAll(frame => frame != null) &&
            _framesPerSecond > 0f &&
            !float.IsInfinity(_framesPerSecond);
    }
}
