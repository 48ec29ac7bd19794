/*
 * Resolution is a fixed one-second pause on scaled time, ended early by the token, and it changes
 * no state.
 */
using System;
using Cysharp.Threading.Tasks;

namespace RalriLio.Battle.Turns
{
	/// <summary>Holds the Resolution phase for one second.</summary>
	public sealed class ResolutionPhaseController : IBattlePhaseController
	{
		public BattlePhase Phase => BattlePhase.Resolution;

		public UniTask RunAsync(System.Threading.CancellationToken cancellationToken)
		{
			return UniTask.Delay(TimeSpan.FromSeconds(1d), cancellationToken: cancellationToken);
		}
	}
}
