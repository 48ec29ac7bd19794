/*
 * Contract for code that runs one battle phase as cancellable asynchronous work.
 */
using System.Threading;
using Cysharp.Threading.Tasks;

namespace RalriLio.Battle.Turns
{
    public interface IBattlePhaseController
    {
        BattlePhase Phase { get; }

        UniTask RunAsync(CancellationToken cancellationToken);
    }
}
