/*
 * Describes a diamond-shaped grid by column and row counts and a positive cell size, all checked
 * when the struct is built. GridPointToLocal maps a fractional grid coordinate to the x/y plane
 * with the grid centre at the origin: each column step moves (+w/2, +h/2) and each row step moves
 * (-w/2, +h/2). TryLocalToCell runs that mapping in reverse and rounds to the nearest cell.
 */
using System;
using UnityEngine;

namespace RalriLio.Battlefield
{
    /// <summary>A diamond grid in the x/y plane. Local origin is pattern center.</summary>
    public readonly struct IsometricGridLayout
    {
        /// <summary>
        /// Throws ArgumentOutOfRangeException for a count below one or a cell dimension that is
        /// zero or negative.
        /// </summary>
        public IsometricGridLayout(int columns, int rows, Vector2 cellSize)
        {
            if (columns <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(columns), columns, "Grid must have at least one column.");
            }

            if (rows <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(rows), rows, "Grid must have at least one row.");
            }

            if (cellSize.x <= 0f || cellSize.y <= 0f)
            {
                throw new ArgumentOutOfRangeException(nameof(cellSize), cellSize, "Cell dimensions must be positive.");
            }

            Columns = columns;
            Rows = rows;
            CellSize = cellSize;
        }

        public int Columns { get; }
        public int Rows { get; }
        public Vector2 CellSize { get; }
        public Vector3 CenterLocal => Vector3.zero;

        public bool Contains(Vector2Int cell)
        {
            return cell.x >= 0 && cell.x < Columns && cell.y >= 0 && cell.y < Rows;
        }

        public Vector3 CellToLocal(Vector2Int cell)
        {
            if (!Contains(cell))
            {
                throw new ArgumentOutOfRangeException(nameof(cell), cell, "Cell is outside the grid.");
            }

            return GridPointToLocal(cell);
        }

        /// <summary>
        /// Accepts fractional points, such as cell edges at half-integers. For a 3 x 3 grid with 2
        /// x 1 cells, point (2, 0) centres to column 1, row -1, giving local (2, 0).
        /// </summary>
        public Vector3 GridPointToLocal(Vector2 gridPoint)
        {
            float centeredColumn = gridPoint.x - ((Columns - 1) * 0.5f);
            float centeredRow = gridPoint.y - ((Rows - 1) * 0.5f);
            return new Vector3(
                (centeredColumn - centeredRow) * CellSize.x * 0.5f,
                (centeredColumn + centeredRow) * CellSize.y * 0.5f,
                0f);
        }

        /// <summary>
        /// Rounds half up, so a point exactly on a shared edge goes to the higher index. The out
        /// cell is filled even when the method returns false, for example (-1, 0) just outside the
        /// first column.
        /// </summary>
        public bool TryLocalToCell(Vector3 localPosition, out Vector2Int cell)
        {
            float column =
                (localPosition.x / CellSize.x) + (localPosition.y / CellSize.y) + ((Columns - 1) * 0.5f);
            float row =
                -(localPosition.x / CellSize.x) + (localPosition.y / CellSize.y) + ((Rows - 1) * 0.5f);
            cell = new Vector2Int(
                Mathf.FloorToInt(column + 0.5f),
                Mathf.FloorToInt(row + 0.5f));
            return Contains(cell);
        }
    }
}
