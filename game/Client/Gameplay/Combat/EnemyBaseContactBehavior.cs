/*
 * Declares two enums, one with two enemy base-contact behaviors and one with two reasons for
 * removing an enemy.
 */
using JetBrains.Annotations;

namespace Client.Gameplay.Combat
{
    public enum EnemyBaseContactBehavior
    {
        RemainAndAttack,
        DespawnAfterAttack
    }

    public enum EnemyRemovalReason
    {
        Destroyed,
        ReachedBase
    }
}
