/*
 * Keeps a serialized list of enemy spawn entries, copied from the caller's list or rebuilt empty
 * when null, and reports the latest turn any entry names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Client.Gameplay.Combat
{
    [Serializable]
    public sealed class EnemySpawnSchedule
    {
        [SerializeField] private List<EnemySpawnEntry> _entries = new();

        public EnemySpawnSchedule()
        {
        }

        public EnemySpawnSchedule(IReadOnlyList<EnemySpawnEntry> entries)
        {
            _entries = entries == null ? new() : new(entries);
        }

        public IReadOnlyList<EnemySpawnEntry> Entries => _entries ??= new();

        /// <summary>
        /// Null entries are skipped and an empty list gives 0; entries for turns 2 and 5 give 5.
        /// </summary>
        public int LastScheduledTurn =>
            Entries.Where(entry => entry != null).Select(entry => entry.TurnNumber).DefaultIfEmpty(0).Max();
    }
}
