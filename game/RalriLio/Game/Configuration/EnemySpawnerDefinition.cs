/*
 * Describes one enemy spawner: a compass direction, a distance from the board centre, a per-enemy
 * offset and a spawn schedule. TryResolveCell turns the direction and distance into a local
 * position and asks an IsometricGridLayout built from the board for the grid cell under it. Raw
 * serialized values are kept as written. DistanceFromCenter clamps them for consumers, and
 * HasValidDistance reports whether the raw distance was usable.
 */
using System;
using RalriLio.Battlefield;
using Client.Gameplay.Combat;
using UnityEngine;

namespace RalriLio.Game.Configuration
{
    [Serializable]
    public sealed class EnemySpawnerDefinition
    {
        /// <summary>
        /// Equals the sine and cosine of 45 degrees, so the diagonal vectors have unit length, like
        /// the axis vectors, and every direction travels the same distance.
        /// </summary>
        private const float DiagonalDirectionComponent = 0.70710677f;

        [UnityEngine.SerializeField]
        private EnemySpawnerDirection _direction;

        [UnityEngine.SerializeField]
        [UnityEngine.Min(0.01f)]
        [UnityEngine.Tooltip("Distance from board center in local world units.")]
        private float _distanceFromCenter = 4.25f;

        [UnityEngine.SerializeField]
        private Vector2 _offsetPerEnemy;

        [UnityEngine.SerializeField]
        private EnemySpawnSchedule _schedule;

        public EnemySpawnerDefinition(
            EnemySpawnerDirection direction,
            float distanceFromCenter,
            Vector2 offsetPerEnemy,
            EnemySpawnSchedule schedule)
        {
            _direction = direction;
            _distanceFromCenter = distanceFromCenter;
            _offsetPerEnemy = offsetPerEnemy;
            _schedule = schedule;
        }

        public EnemySpawnerDirection Direction => _direction;
        public float DistanceFromCenter => Mathf.Max(0.01f, _distanceFromCenter);
        /// <summary>
        /// Rejects zero, negative, NaN and infinite raw distances; the validator and TryResolveCell
        /// both depend on this check.
        /// </summary>
        public bool HasValidDistance => _distanceFromCenter > 0f &&
                                        !float.IsNaN(_distanceFromCenter) &&
                                        !float.IsInfinity(_distanceFromCenter);
        /// <summary>
        /// Derived from the enum's underlying integer, so reordering the enum changes the angle;
        /// value 0 gives 180 degrees and value 2 gives 90.
        /// </summary>
        public float RotationDegrees => 180f - ((int)_direction * 45f);
        public Vector2 OffsetPerEnemy => _offsetPerEnemy;
        public EnemySpawnSchedule Schedule => _schedule;

        /// <summary>
        /// Returns false with cell left at (0,0) when the board is missing or invalid, the distance
        /// is unusable, or the direction is undefined. Otherwise the result is whatever the grid
        /// layout reports for the computed local position.
        /// </summary>
        public bool TryResolveCell(BoardDefinition board, out Vector2Int cell)
        {
            cell = default;
            if (board == null ||
                !board.IsValid ||
                !HasValidDistance ||
                !Enum.IsDefined(typeof(EnemySpawnerDirection), _direction))
            {
                return false;
            }

            // The layout is built from the board's clamped values, which equal the raw ones here
            // because board.IsValid has already passed.
            IsometricGridLayout layout = new IsometricGridLayout(
                board.Columns,
                board.Rows,
                board.CellSize);
            // The raw distance is safe to use because HasValidDistance passed; for example, East
            // at 4.25 gives the local position (4.25, 0).
            Vector2 localPosition = ResolveLocalDirection(_direction) * _distanceFromCenter;
            return layout.TryLocalToCell(localPosition, out cell);
        }

        /// <summary>
        /// The zero vector in the default case is not reached through TryResolveCell, because that
        /// method rejects undefined directions first.
        /// </summary>
        private static Vector2 ResolveLocalDirection(EnemySpawnerDirection direction)
        {
            switch (direction)
            {
                case EnemySpawnerDirection.North:
                    return Vector2.up;
                case EnemySpawnerDirection.NorthEast:
                    return new Vector2(DiagonalDirectionComponent, DiagonalDirectionComponent);
                case EnemySpawnerDirection.East:
                    return Vector2.right;
                case EnemySpawnerDirection.SouthEast:
                    return new Vector2(DiagonalDirectionComponent, -DiagonalDirectionComponent);
                case EnemySpawnerDirection.South:
                    return Vector2.down;
                case EnemySpawnerDirection.SouthWest:
                    return new Vector2(-DiagonalDirectionComponent, -DiagonalDirectionComponent);
                case EnemySpawnerDirection.West:
                    return Vector2.left;
                case EnemySpawnerDirection.NorthWest:
                    return new Vector2(-DiagonalDirectionComponent, DiagonalDirectionComponent);
                default:
                    return Vector2.zero;
            }
        }
    }
}
