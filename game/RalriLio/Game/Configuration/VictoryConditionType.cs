/*
 * Two kinds of victory condition a level can use.
 */
namespace RalriLio.Game.Configuration
{
    public enum VictoryConditionType
    {
        SurviveAllWaves = 0,
        DestroyEnemyCount = 1
    }
}
