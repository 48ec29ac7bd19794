/*
 * A serializable list of inventory entries given automatically on reaching a level.
 * ProgressionRules picks one reward per level, and GameSession adds its entries to the inventory.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RalriLio.Game.Configuration
{
    [Serializable]
    public sealed class LevelUpReward
    {
        [SerializeField]
        private List<InventoryEntry> _inventoryEntries = new();

        public LevelUpReward()
        {
        }

        public LevelUpReward(IReadOnlyList<InventoryEntry> inventoryEntries)
        {
            // Copies the caller's list, so later changes to that list don't alter the reward. A
            // null argument becomes an empty list.
            _inventoryEntries = inventoryEntries == null
                ? new List<InventoryEntry>()
                : new List<InventoryEntry>(inventoryEntries);
        }

        /// <summary>
        /// A null field is replaced by an empty list on first read, so readers never get null.
        /// </summary>
        public IReadOnlyList<InventoryEntry> InventoryEntries =>
            _inventoryEntries ??= new List<InventoryEntry>();
    }
}
