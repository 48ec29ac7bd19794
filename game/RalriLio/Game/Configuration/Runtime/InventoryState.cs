/*
 * Runtime inventory built from a list of entries and later extended through Grant. Each definition
 * has one item state: duplicates merge into a single amount, and Items keeps the order in which
 * definitions first appeared. TryConsume checks that an item is available and lowers its amount
 * only when ConsumeOnPlacement is set. Grant raises ItemsGranted once per call if it applied any
 * entry.
 */
using System;
using System.Collections.Generic;
using RalriLio.Battlefield.Placement;
using UnityEngine;

namespace RalriLio.Game.Configuration.Runtime
{
    public sealed class InventoryState
    {
        /// <summary>
        /// _items and _byDefinition hold the same item objects: the list gives the public order and
        /// the dictionary gives lookup. Both must be updated together.
        /// </summary>
        private readonly List<InventoryItemState> _items = new();
        private readonly Dictionary<OpticalPlacementDefinition, InventoryItemState> _byDefinition = new();

        public InventoryState(
            IReadOnlyList<InventoryEntry> entries,
            bool consumeOnPlacement)
        {
            ConsumeOnPlacement = consumeOnPlacement;

            if (entries != null)
            {
                for (int entryIndex = 0; entryIndex < entries.Count; entryIndex++)
                {
                    InventoryEntry entry = entries[entryIndex];
                    // Null entries and entries without an element are skipped. For example,
                    // entries A×2, B×1, A×3 give Items [A:5, B:1]. Amounts are not checked with
                    // HasValidAmount here; a negative one is floored by InventoryItemState.
                    if (entry == null || entry.Element == null)
                    {
                        continue;
                    }

                    if (_byDefinition.TryGetValue(entry.Element, out InventoryItemState existing))
                    {
                        existing.Add(entry.Amount);
                        continue;
                    }

                    var item = new InventoryItemState(entry.Element, entry.Amount);
                    _items.Add(item);
                    _byDefinition.Add(item.Definition, item);
                }
            }
        }

        public bool ConsumeOnPlacement { get; }
        public IReadOnlyList<InventoryItemState> Items => _items;

        public event Action ItemsGranted;

        public bool TryGetAmount(
            OpticalPlacementDefinition definition,
            out int amount)
        {
            if (definition != null &&
                _byDefinition.TryGetValue(definition, out InventoryItemState item))
            {
                amount = item.Amount;
                return true;
            }

            amount = 0;
            return false;
        }

        public bool TryConsume(OpticalPlacementDefinition definition)
        {
            // Returns false for a null or unknown definition, or when the amount is 0.
            if (definition == null ||
                !_byDefinition.TryGetValue(definition, out InventoryItemState item) ||
                item.Amount <= 0)
            {
                return false;
            }

            // When consumption is off, this returns true without lowering the amount, so the item
            // never runs out.
            if (ConsumeOnPlacement)
            {
                item.Consume();
            }

            return true;
        }

        internal void Grant(IReadOnlyList<InventoryEntry> entries)
        {
            if (entries == null || entries.Count == 0)
            {
                return;
            }

            bool changed = false;

            for (int entryIndex = 0; entryIndex < entries.Count; entryIndex++)
            {
                InventoryEntry entry = entries[entryIndex];
                // Unlike the constructor, Grant also skips entries that fail HasValidAmount, and
                // those don't count as a change.
                if (entry == null || entry.Element == null || !entry.HasValidAmount)
                {
                    continue;
                }

                if (_byDefinition.TryGetValue(entry.Element, out InventoryItemState existing))
                {
                    existing.Add(entry.Amount);
                }
                else
                {
                    var item = new InventoryItemState(entry.Element, entry.Amount);
                    _items.Add(item);
                    _byDefinition.Add(item.Definition, item);
                }

                // Set for both new and existing items, so subscribers hear about any applied
                // entry.
                changed = true;
            }

            if (changed)
            {
                // Raised once after all entries are applied, not once per entry.
                ItemsGranted?.Invoke();
            }
        }
    }
}
