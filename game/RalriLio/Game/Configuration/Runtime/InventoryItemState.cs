/*
 * Counts how many of one placement definition the inventory holds. Every change floors the amount
 * at zero, and only code in this assembly can change it.
 */
using System;
using UnityEngine;

namespace RalriLio.Game.Configuration.Runtime
{
    public sealed class InventoryItemState
    {
        public InventoryItemState(
            RalriLio.Battlefield.Placement.OpticalPlacementDefinition definition,
            int amount)
        {
            Definition = definition ??
                throw new ArgumentNullException(nameof(definition));
            Amount = Mathf.Max(0, amount);
        }

        public RalriLio.Battlefield.Placement.OpticalPlacementDefinition Definition { get; }

        public int Amount { get; private set; }

        internal void Add(int amount)
        {
            // Negative amounts subtract. For example, 2 + -5 gives 0, not -3.
            Amount = Mathf.Max(0, Amount + amount);
        }

        internal void Consume()
        {
            Amount = Mathf.Max(0, Amount - 1);
        }
    }
}
