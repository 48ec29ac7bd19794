/*
 * Tracks which board cells hold optical placements during preparation, hands out placement ids,
 * and decides whether a cell may take a new placement. Two dictionaries map cell to id and id to
 * cell, and every add and remove updates both together. A small struct bundles one placement's id,
 * cell, definition and visual.
 */
using System.Collections.Generic;
using UnityEngine;

namespace RalriLio.Battlefield.Placement
{
    public sealed class PreparationBoardState
    {
        private readonly IsometricGridLayout _layout;
        private readonly float _reservedCenterRadiusInCells;
        private readonly Dictionary<Vector2Int, int> _occupantsByCell = new Dictionary<Vector2Int, int>();
        private readonly Dictionary<int, Vector2Int> _cellsByPlacement = new Dictionary<int, Vector2Int>();

        /// <summary>
        /// Starts at 1 and only grows, so ids are never reused after Remove, and the 0 that
        /// TryPlace returns on failure never names a real placement.
        /// </summary>
        private int _nextPlacementId = 1;

        public PreparationBoardState(IsometricGridLayout layout, float reservedCenterRadiusInCells)
        {
            _layout = layout;
            // Negative radii are clamped to zero, which turns the reserved area off.
            _reservedCenterRadiusInCells = Mathf.Max(0.0f, reservedCenterRadiusInCells);
        }

        public int Count => _cellsByPlacement.Count;

        public bool CanPlace(Vector2Int cell)
        {
            return GetPlacementStatus(cell) == PlacementValidationStatus.Valid;
        }

        /// <summary>
        /// Checks run in order (outside the board, reserved centre, occupied), and the first that
        /// applies is returned.
        /// </summary>
        public PlacementValidationStatus GetPlacementStatus(Vector2Int cell)
        {
            if (!_layout.Contains(cell))
            {
                return PlacementValidationStatus.OutsideBoard;
            }

            if (IsReservedForPlayer(cell))
            {
                return PlacementValidationStatus.ReservedForPlayer;
            }

            return _occupantsByCell.ContainsKey(cell)
                ? PlacementValidationStatus.Occupied
                : PlacementValidationStatus.Valid;
        }

        /// <summary>
        /// Cells within the radius of the board's geometric centre, measured in cell units, are
        /// reserved. Example: a 7×7 board has its centre at (3,3); with radius 1.0, cell (4,3) is
        /// reserved and (4,4), about 1.41 away, is not.
        /// </summary>
        public bool IsReservedForPlayer(Vector2Int cell)
        {
            if (!_layout.Contains(cell) || _reservedCenterRadiusInCells <= 0.0f)
            {
                return false;
            }

            Vector2 boardCenter = new Vector2(
                (_layout.Columns - 1) * 0.5f,
                (_layout.Rows - 1) * 0.5f);
            return Vector2.Distance(cell, boardCenter) <= _reservedCenterRadiusInCells;
        }

        public bool TryPlace(Vector2Int cell, out int placementId)
        {
            placementId = 0;
            if (!CanPlace(cell))
            {
                return false;
            }

            // Both maps are written only after CanPlace has confirmed the cell is free, so Add
            // never meets a duplicate cell.
            placementId = _nextPlacementId++;
            _occupantsByCell.Add(cell, placementId);
            _cellsByPlacement.Add(placementId, cell);
            return true;
        }

        public bool Remove(int placementId)
        {
            if (!_cellsByPlacement.TryGetValue(placementId, out Vector2Int cell))
            {
                return false;
            }

            _cellsByPlacement.Remove(placementId);
            _occupantsByCell.Remove(cell);
            return true;
        }

        public bool TryGetCell(int placementId, out Vector2Int cell)
        {
            return _cellsByPlacement.TryGetValue(placementId, out cell);
        }
    }

    public readonly struct PreparedOpticalPlacement
    {
        public PreparedOpticalPlacement(
            int placementId,
            Vector2Int cell,
            OpticalPlacementDefinition definition,
            PlacedOpticalVisual visual)
        {
            PlacementId = placementId;
            Cell = cell;
            Definition = definition;
            Visual = visual;
        }

        public int PlacementId { get; }
        public Vector2Int Cell { get; }
        public OpticalPlacementDefinition Definition { get; }
        public PlacedOpticalVisual Visual { get; }
    }
}
