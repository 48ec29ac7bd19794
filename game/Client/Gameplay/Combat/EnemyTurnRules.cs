/*
 * Plans one enemy phase. The enemy moves straight toward the base by at most its per-phase
 * distance, stops at attack range, and the plan flags whether that reach is within this phase's
 * movement. The result is returned as an immutable plan.
 */
using System;
using UnityEngine;

namespace Client.Gameplay.Combat
{
    public readonly struct EnemyTurnPlan
    {
        public EnemyTurnPlan(Vector2 destination, bool attacksBase)
        {
            Destination = destination;
            AttacksBase = attacksBase;
        }

        public Vector2 Destination { get; }
        public bool AttacksBase { get; }
    }

    public static class EnemyTurnRules
    {
        private const float DistanceTolerance = 0.0001f;

        public static EnemyTurnPlan Plan(
            Vector2 currentPosition,
            Vector2 basePosition,
            EnemyStats stats)
        {
            if (stats == null)
                throw new ArgumentNullException(nameof(stats));

            var toBase = basePosition - currentPosition;
            var centerDistance = toBase.magnitude;
            var remainingGap = Mathf.Max(0f, centerDistance - stats.AttackRange);
            var movementDistance = Mathf.Min(
                stats.MovementDistancePerPhase,
                remainingGap);

            Vector2 destination = currentPosition;
            // The tolerance avoids dividing by a near-zero distance when the enemy sits on the
            // base.
            if (centerDistance > DistanceTolerance && movementDistance > 0f)
                destination += toBase / centerDistance * movementDistance;

            // Example: distance 5, range 1 and move 3 give a gap of 4, so the enemy moves 3 and
            // does not attack. The next phase has a gap of 1, so it moves 1 and attacks.
            var attacksBase = remainingGap <=
                stats.MovementDistancePerPhase + DistanceTolerance;

            return new EnemyTurnPlan(destination, attacksBase);
        }
    }
}
