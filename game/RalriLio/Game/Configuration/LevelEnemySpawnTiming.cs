/*
 * Two choices for when enemies spawn, before or after actions.
 */
namespace RalriLio.Game.Configuration
{
    public enum LevelEnemySpawnTiming
    {
        BeforeActions = 0,
        AfterActions = 1
    }
}
