/*
 * Names two spawn timings: before or after actions.
 */
namespace RalriLio.Battle.Turns
{
    public enum EnemySpawnTiming
    {
        BeforeActions = 0,
        AfterActions = 1
    }
}
