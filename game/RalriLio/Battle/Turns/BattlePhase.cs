/*
 * Names the battle's phases; Idle means no battle is running.
 */
namespace RalriLio.Battle.Turns
{
    public enum BattlePhase
    {
        Idle = 0,
        Preparation = 1,
        Laser = 2,
        Resolution = 3,
        Enemy = 4
    }
}
