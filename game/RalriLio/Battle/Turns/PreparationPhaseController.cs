/*
 * Holds the preparation phase open on a completion source that TryComplete resolves once the
 * coordinator accepts the setup, or that token cancellation cancels. Enter and exit are paired
 * through try/finally, so interaction is switched off however the wait ends.
 */
using System;
using Client.Gameplay.Input;
using Client.Gameplay.LaserSystem;
using Cysharp.Threading.Tasks;
using RalriLio.Battlefield.Placement;
using UnityEngine;
using VContainer;

namespace RalriLio.Battle.Turns
{
	/// <summary>Keeps battlefield building open until the player asks to end the turn.</summary>
	public sealed class PreparationPhaseController : IBattlePhaseController
	{
		private readonly PreparationPhaseInteractionCoordinator _interactions;
		private UniTaskCompletionSource _completionSource;

		[Inject]
		public PreparationPhaseController(
			PreparationPhaseInteractionCoordinator interactions)
		{
			_interactions = interactions;
		}

		public BattlePhase Phase => BattlePhase.Preparation;

		public async UniTask RunAsync(System.Threading.CancellationToken cancellationToken)
		{
			var completionSource = new UniTaskCompletionSource();
			_completionSource = completionSource;

			using System.Threading.CancellationTokenRegistration registration =
				cancellationToken.Register(() => completionSource.TrySetCanceled(cancellationToken));
			try
			{
				_interactions.EnterPreparation();
				await completionSource.Task;
			}
			finally
			{
				_interactions.ExitPreparation();
				// Clears the field only if no later RunAsync has replaced it, so an older run's
				// cleanup cannot null a newer source.
				if (ReferenceEquals(_completionSource, completionSource))
				{
					_completionSource = null;
				}
			}
		}

		public bool TryComplete()
		{
			return _completionSource != null
				&& _interactions.TryCommitPreparation()
				&& _completionSource.TrySetResult();
		}
	}
}
