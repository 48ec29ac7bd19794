/*
 * Fires the shot captured at the end of preparation and keeps the laser phase open while that shot
 * is visible. When no shot fires, or its duration is zero or less, the phase ends at once.
 */
using System;
using Cysharp.Threading.Tasks;
using VContainer;

namespace RalriLio.Battle.Turns
{
	/// <summary>Resolves the player-committed shot inside the dedicated Laser phase.</summary>
	public sealed class LaserPhaseController : IBattlePhaseController
	{
		private readonly PreparationPhaseInteractionCoordinator _interactions;

		[Inject]
		public LaserPhaseController(PreparationPhaseInteractionCoordinator interactions)
		{
			_interactions = interactions;
		}

		public BattlePhase Phase => BattlePhase.Laser;

		public async UniTask RunAsync(System.Threading.CancellationToken cancellationToken)
		{
			if (!_interactions.TryFireCommittedShot(out float visibleDuration) || visibleDuration <= 0f)
			{
				return;
			}

			await UniTask.Delay(
				TimeSpan.FromSeconds(visibleDuration),
				cancellationToken: cancellationToken);
		}
	}
}
