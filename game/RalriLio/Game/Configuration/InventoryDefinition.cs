/*
 * Holds a starting inventory as a list of element-and-amount entries with a content identity.
 * Initialize copies the given entries into a new list, so later changes to the caller's list do
 * not affect this definition; null becomes an empty list.
 */
using System;
using System.Collections.Generic;

namespace RalriLio.Game.Configuration
{
    [Serializable]
    public sealed class InventoryDefinition : ContentDefinition
    {
        [UnityEngine.SerializeField]
        private List<InventoryEntry> _entries = new List<InventoryEntry>();

        public IReadOnlyList<InventoryEntry> Entries => _entries;

        internal void Initialize(
            ContentId id,
            string displayName,
            IReadOnlyList<InventoryEntry> entries)
        {
            InitializeIdentity(id, displayName);
            _entries = entries == null
                ? new List<InventoryEntry>()
                : new List<InventoryEntry>(entries);
        }
    }
}
