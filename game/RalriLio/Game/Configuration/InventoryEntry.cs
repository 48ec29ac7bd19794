/*
 * Pairs one optical element with a count. Amount is clamped to at least 1 for consumers, while
 * HasValidAmount exposes the raw value for validation; for example, a raw 0 reads as 1 and fails
 * HasValidAmount.
 */
using System;

namespace RalriLio.Game.Configuration
{
    [Serializable]
    public sealed class InventoryEntry
    {
        [UnityEngine.SerializeField]
        private Battlefield.Placement.OpticalPlacementDefinition _element;

        [UnityEngine.SerializeField]
        [UnityEngine.Min(1)]
        private int _amount = 1;

        public InventoryEntry(
            Battlefield.Placement.OpticalPlacementDefinition element,
            int amount)
        {
            _element = element;
            _amount = amount;
        }

        public Battlefield.Placement.OpticalPlacementDefinition Element => _element;

        public int Amount => UnityEngine.Mathf.Max(1, _amount);

        internal bool HasValidAmount => _amount > 0;
    }
}
