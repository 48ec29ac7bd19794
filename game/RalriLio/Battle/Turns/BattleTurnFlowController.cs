using System;
using System.Collections.Generic;
using System.Threading;
using Cysharp.Threading.Tasks;
using VContainer;

namespace RalriLio.Battle.Turns
{
    /// <summary>
    /// Drives the battle by running one phase controller after another until the turn system
    /// reports Idle or refuses to advance. Controllers are keyed by the phase each reports, and the
    /// loop awaits the controller for the current phase before asking the turn system to advance.
    /// Dispose cancels the shared token, which ends a running phase and the loop.
    /// </summary>
    public sealed class BattleTurnFlowController : IDisposable
    {
        private readonly IBattleTurnSystem _battleTurns;
        private readonly IReadOnlyDictionary<BattlePhase, IBattlePhaseController> _phaseControllers;
        private readonly CancellationTokenSource _lifetimeCancellation = new();
        private bool _isRunning;
        private bool _isDisposed;

        [Inject]
        public BattleTurnFlowController(
            IBattleTurnSystem battleTurns,
            PreparationPhaseController preparationPhase,
            LaserPhaseController laserPhase,
            ResolutionPhaseController resolutionPhase,
            EnemyPhaseController enemyPhase)
        {
            _battleTurns = battleTurns;

            var controllers = new Dictionary<BattlePhase, IBattlePhaseController>();
            // Each controller is keyed by its own Phase value; two controllers reporting the same
            // phase make Add throw.
            controllers.Add(preparationPhase.Phase, preparationPhase);
            controllers.Add(laserPhase.Phase, laserPhase);
            controllers.Add(resolutionPhase.Phase, resolutionPhase);
            controllers.Add(enemyPhase.Phase, enemyPhase);
            _phaseControllers = controllers;
        }

        public void Start()
        {
            if (_isDisposed || _isRunning)
            {
                return;
            }

            _isRunning = true;
            // Fire and forget; _isRunning blocks a second concurrent loop until this one exits.
            RunAsync(_lifetimeCancellation.Token).Forget();
        }

        public void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }

            _isDisposed = true;
            _lifetimeCancellation.Cancel();
            _lifetimeCancellation.Dispose();
        }

        private async UniTaskVoid RunAsync(CancellationToken cancellationToken)
        {
            try
            {
                while (_battleTurns.Phase != BattlePhase.Idle)
                {
                    if (!_phaseControllers.TryGetValue(_battleTurns.Phase, out var controller))
                    {
                        // A phase with no controller stops the loop instead of spinning on it.
                        return;
                    }

                    await controller.RunAsync(cancellationToken);

                    // A refused advance ends the flow; the phase is not re-run.
                    if (!_battleTurns.TryAdvancePhase())
                    {
                        return;
                    }
                }
            }
            catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
            {
            }
            finally
            {
                // Reset on every exit path so Start can run the loop again if the controller is
                // not disposed.
                _isRunning = false;
            }
        }
    }
}
