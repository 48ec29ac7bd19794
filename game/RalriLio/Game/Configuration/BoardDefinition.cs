/*
 * A serializable board size: column and row counts plus the size of one cell. The public getters
 * clamp the raw inspector values to usable minimums, while IsValid reports whether the raw values
 * were already acceptable, so callers can choose between safe values and strict checking.
 */
using System;
using UnityEngine;

namespace RalriLio.Game.Configuration
{
    [Serializable]
    public sealed class BoardDefinition
    {
        [UnityEngine.SerializeField]
        [UnityEngine.Min(1)]
        private int _columns = 12;

        [UnityEngine.SerializeField]
        [UnityEngine.Min(1)]
        private int _rows = 12;

        [UnityEngine.SerializeField]
        private Vector2 _cellSize = new Vector2(1f, 0.5f);

        public BoardDefinition()
        {
        }

        public BoardDefinition(int columns, int rows, Vector2 cellSize)
        {
            _columns = columns;
            _rows = rows;
            _cellSize = cellSize;
        }

        public int Columns => Mathf.Max(1, _columns);
        public int Rows => Mathf.Max(1, _rows);
        /// <summary>
        /// Each axis is clamped separately to at least 0.01, so a raw size of (0, 0.5) reads as
        /// (0.01, 0.5).
        /// </summary>
        public Vector2 CellSize => new Vector2(Mathf.Max(0.01f, _cellSize.x), Mathf.Max(0.01f, _cellSize.y));
        public bool IsValid =>
            _columns > 0 &&
            _rows > 0 &&
            _cellSize.x > 0f &&
            _cellSize.y > 0f &&
            !float.IsNaN(_cellSize.x) &&
            !float.IsNaN(_cellSize.y);

        /// <summary>
        /// Bounds use the clamped counts and zero-based indices; with 12 columns and 12 rows, valid
        /// cells run from (0,0) to (11,11).
        /// </summary>
        public bool Contains(Vector2Int cell) => cell.x >= 0 && cell.y >= 0 && cell.x < Columns && cell.y < Rows;
    }
}
