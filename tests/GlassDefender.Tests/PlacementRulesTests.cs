/*
 * Checks the preparation board's placement rules and the inventory's bookkeeping on their own,
 * without loading a scene. The constructor resets the Unity host and then builds a mirror and a
 * prism definition through TestContent, which the inventory tests share. Board tests go through
 * NewBoard, which makes a 5x5 isometric layout and varies only the reserved radius. Inventory
 * tests build an InventoryState from entry arrays and a flag for whether placement consumes, then
 * check merged amounts, consumption and grant announcements.
 */
using RalriLio.Battlefield;
using RalriLio.Battlefield.Placement;
using RalriLio.Game.Configuration;
using RalriLio.Game.Configuration.Runtime;
using UnityEngine;
using Xunit;

namespace GlassDefender.Tests
{
    public class PlacementRulesTests
    {
        private readonly OpticalPlacementDefinition _mirror;
        private readonly OpticalPlacementDefinition _prism;

        /// <summary>
        /// xUnit makes a new instance for every test, so each test gets the reset host and freshly
        /// created definitions.
        /// </summary>
        public PlacementRulesTests()
        {
            UnityHost.Reset();
            _mirror = TestContent.Element("mirror");
            _prism = TestContent.Element("prism", OpticalElementKind.Prism);
        }

        /// <summary>
        /// With radius 1, column -1 and row 5 lie outside the 0..4 range. (2,3) is one row from the
        /// centre and is reserved, but the diagonal (3,3) is valid, so at this radius the
        /// reservation does not reach diagonal neighbours. Radius 0 reserves nothing, not even the
        /// centre.
        /// </summary>
        [Theory]
        [InlineData(1f, -1, 0, PlacementValidationStatus.OutsideBoard)]
        [InlineData(1f, 5, 2, PlacementValidationStatus.OutsideBoard)]
        [InlineData(1f, 2, 2, PlacementValidationStatus.ReservedForPlayer)] // the centre
        [InlineData(1f, 2, 3, PlacementValidationStatus.ReservedForPlayer)] // at the radius
        [InlineData(1f, 3, 3, PlacementValidationStatus.Valid)] // beyond it, diagonally
        [InlineData(0f, 2, 2, PlacementValidationStatus.Valid)] // no reserved radius
        public void PreparationBoard_RejectsCellsOffTheBoardOrAroundThePlayer(
            float reservedRadius, int column, int row, PlacementValidationStatus expected) =>
            Assert.Equal(expected, NewBoard(reservedRadius).GetPlacementStatus(new Vector2Int(column, row)));

        [Fact]
        public void PreparationBoard_HoldsOnePlacementPerCell_UntilItIsRemoved()
        {
            // Cells (0,0) and (4,4) are opposite corners, both clear of the radius-1 reservation
            // around the centre.
            PreparationBoardState board = NewBoard(1f);
            var cell = new Vector2Int(0, 0);

            Assert.True(board.TryPlace(cell, out int first));
            Assert.True(board.TryPlace(new Vector2Int(4, 4), out int second));
            Assert.NotEqual(first, second);
            Assert.Equal(PlacementValidationStatus.Occupied, board.GetPlacementStatus(cell));
            // A refused placement still writes its out value, and that value is 0.
            Assert.False(board.TryPlace(cell, out int refused));
            Assert.Equal(0, refused);
            Assert.True(board.TryGetCell(first, out Vector2Int placed));
            Assert.Equal(cell, placed);

            // The second Remove returns false because the id is already gone. Afterwards the cell
            // reads valid again, and only the (4,4) placement counts.
            Assert.True(board.Remove(first));
            Assert.False(board.Remove(first));
            Assert.False(board.TryGetCell(first, out _));
            Assert.Equal((PlacementValidationStatus.Valid, 1), (board.GetPlacementStatus(cell), board.Count));
        }

        [Fact]
        public void InventoryState_MergesRepeatedElements_AndSkipsMissingOnes()
        {
            // The entries are mirror x2, a null entry, an entry with no definition, and mirror x1.
            // Both kinds of missing entry are dropped, and the two mirror entries merge into one
            // item of 3.
            var inventory = new InventoryState(
                new[] { new InventoryEntry(_mirror, 2), null, new InventoryEntry(null, 3), new InventoryEntry(_mirror, 1) },
                true);

            Assert.Single(inventory.Items);
            Assert.True(inventory.TryGetAmount(_mirror, out int amount));
            Assert.Equal(3, amount);
            Assert.False(inventory.TryGetAmount(_prism, out _));
        }

        [Theory]
        [InlineData(true, false, 0)] // consumed on placement: one, then refused when empty
        [InlineData(false, true, 1)] // not consumed: the amount stays
        public void InventoryState_TryConsume_TakesOneOnlyWhenPlacementConsumes(bool consumes, bool secondAccepted, int left)
        {
            var inventory = new InventoryState(new[] { new InventoryEntry(_mirror, 1) }, consumes);

            Assert.True(inventory.TryConsume(_mirror));
            Assert.Equal(secondAccepted, inventory.TryConsume(_mirror));
            Assert.False(inventory.TryConsume(_prism));
            inventory.TryGetAmount(_mirror, out int amount);
            Assert.Equal(left, amount);
        }

        [Fact]
        public void InventoryState_Grant_AddsValidEntries_AndAnnouncesOnlyAChange()
        {
            var inventory = new InventoryState(new[] { new InventoryEntry(_mirror, 1) }, true);
            int announcements = 0;
            inventory.ItemsGranted += () => announcements++;

            // This grant holds only an entry with no definition and a zero-amount prism, so
            // nothing changes and ItemsGranted does not fire.
            inventory.Grant(new[] { new InventoryEntry(null, 1), new InventoryEntry(_prism, 0) });
            Assert.Equal(0, announcements);

            // This grant raises the mirror from 1 to 3 and appends the prism after it with 1. The
            // event fires once for the whole call, not once per entry.
            inventory.Grant(new[] { new InventoryEntry(_mirror, 2), new InventoryEntry(_prism, 1), null });
            Assert.Equal(1, announcements);
            Assert.Equal(new[] { _mirror, _prism }, new[] { inventory.Items[0].Definition, inventory.Items[1].Definition });
            Assert.Equal(new[] { 3, 1 }, new[] { inventory.Items[0].Amount, inventory.Items[1].Amount });
        }

        /// <summary>
        /// A 5x5 grid with cell size (1, 0.5); only the reserved radius varies between callers.
        /// </summary>
        private static PreparationBoardState NewBoard(float reservedRadius) =>
            new PreparationBoardState(new IsometricGridLayout(5, 5, new Vector2(1f, 0.5f)), reservedRadius);
    }
}
