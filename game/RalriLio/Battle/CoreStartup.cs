/*
 * Runs the battle startup sequence once the container's entry points are initialized. The order
 * matters. Health is reset before the level loads. The level loads before progress tracking
 * begins, so the spawners it creates are already registered. The turn flow starts last, after
 * StartBattle, because its loop exits at once while the phase is Idle.
 */
using Client.Gameplay.Combat;
using RalriLio.Battle.Levels;
using RalriLio.Battle.Turns;
using RalriLio.SceneLoader;
using VContainer;
using VContainer.Unity;

namespace RalriLio.Battle
{
    public sealed class CoreStartup : IStartup, IInitializable
    {
        [Inject]
        private readonly IBattleTurnSystem _battleTurns;

        [Inject]
        private readonly BattleTurnFlowController _turnFlow;

        [Inject]
        private readonly PlayerHealth _playerHealth;

        [Inject]
        private readonly LevelLoader _levelLoader;

        [Inject]
        private readonly LevelProgressController _levelProgress;

        public void Initialize()
        {
            // VContainer calls Initialize on entry points, so this is where Startup actually runs.
            Startup();
        }

        public void Startup()
        {
            _playerHealth.Reset();
            _levelLoader.Load();
            _battleTurns.StartBattle();
            _levelProgress.Begin();
            _turnFlow.Start();
        }
    }
}
