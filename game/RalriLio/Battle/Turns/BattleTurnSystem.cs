/*
 * Tracks the battle phase and turn number, cycling through the four active phases and raising
 * PhaseChanged after every change. TurnNumber rises only when Enemy hands over to Preparation, so
 * it equals the number of completed cycles plus one.
 */
using System;

namespace RalriLio.Battle.Turns
{
    /// <summary>Turn order: Preparation, Laser, Resolution, Enemy, then the next turn's Preparation.</summary>
    public sealed class BattleTurnSystem : IBattleTurnSystem
    {
        public event Action<BattlePhase> PhaseChanged;

        public BattlePhase Phase { get; private set; } = BattlePhase.Idle;

        public int TurnNumber { get; private set; }

        public void StartBattle()
        {
            // Calling StartBattle again resets the count to 1.
            TurnNumber = 1;
            SetPhase(BattlePhase.Preparation);
        }

        public bool TryAdvancePhase()
        {
            switch (Phase)
            {
                case BattlePhase.Preparation:
                    SetPhase(BattlePhase.Laser);
                    return true;
                case BattlePhase.Laser:
                    SetPhase(BattlePhase.Resolution);
                    return true;
                case BattlePhase.Resolution:
                    SetPhase(BattlePhase.Enemy);
                    return true;
                case BattlePhase.Enemy:
                    TurnNumber++;
                    SetPhase(BattlePhase.Preparation);
                    return true;
                // Idle, the phase before StartBattle and after StopBattle, cannot advance, so this
                // returns false.
                default:
                    return false;
            }
        }

        public void StopBattle()
        {
            // TurnNumber keeps its last value.
            SetPhase(BattlePhase.Idle);
        }

        private void SetPhase(BattlePhase phase)
        {
            // Phase is set before the event so that handlers read the new value.
            Phase = phase;
            PhaseChanged?.Invoke(phase);
        }
    }
}
