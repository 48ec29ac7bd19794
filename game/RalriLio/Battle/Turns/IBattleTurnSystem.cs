/*
 * Contract for the battle's phase and turn counter: start, advance, stop, change event.
 */
using System;

namespace RalriLio.Battle.Turns
{
    public interface IBattleTurnSystem
    {
        event Action<BattlePhase> PhaseChanged;

        BattlePhase Phase { get; }

        int TurnNumber { get; }

        void StartBattle();

        bool TryAdvancePhase();

        void StopBattle();
    }
}
