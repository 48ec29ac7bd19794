// Placing mirrors and prisms: dragging an inventory card onto the Core scene's grid during Preparation.
using System.Linq;
using GlassDefender.Example;
using RalriLio.Battle.Turns;
using RalriLio.Battlefield.Placement;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace GlassDefender.Tests
{
    public class PlacementTests
    {
        /// <summary>
        /// The feedback text shown when no drag is under way.
        /// </summary>
        private const string Idle = "DRAG A CARD ONTO THE GRID";

        [Fact]
        public void PlacingTwoMirrorsAndAPrism_PutsEachOnItsCell_AndConsumesItemAndCard()
        {
            UnityHost.Reset();
            CoreScene scene = CoreScene.Load();
            var shell = new CommandShell(scene);
            OpticalInventoryCard[] cards = scene.Cards;

            // The reply also reports the feedback seen while dragging.
            Assert.Contains("placed Mirror on (2,2); while dragging: RELEASE TO PLACE", shell.Execute("place 0 2 2"));
            // The inventory starts with two mirrors and one prism, with one card per unit. Each
            // placement takes one unit and hides its card.
            Assert.Equal(new[] { 1, 1 }, scene.Session.Inventory.Items.Select(item => item.Amount));
            Assert.Equal(new[] { false, true, true }, cards.Select(card => card.gameObject.activeSelf));
            Assert.Contains("placed Mirror on (6,6)", shell.Execute("place 1 6 6"));
            Assert.Contains("placed Prism on (2,6)", shell.Execute("place 2 2 6"));

            Assert.Equal(new[] { 0, 0 }, scene.Session.Inventory.Items.Select(item => item.Amount));
            Assert.All(cards, card => Assert.False(card.gameObject.activeSelf));
            Assert.Equal(Idle, scene.Feedback.text);
            // Visuals come in instance-id order, which is creation order.
            var placed = Visuals().Select(v => (v.name, v.IsPreview, v.transform.position, v.Kind));
            Assert.Equal(new[]
            {
                ("Mirror", false, scene.Battlefield.CellToWorld(new Vector2Int(2, 2)), OpticalElementKind.Mirror),
                ("Mirror", false, scene.Battlefield.CellToWorld(new Vector2Int(6, 6)), OpticalElementKind.Mirror),
                ("Prism", false, scene.Battlefield.CellToWorld(new Vector2Int(2, 6)), OpticalElementKind.Prism)
            }, placed);
            // These are the world positions of the three cells.
            string show = shell.Execute("show");
            Assert.Contains("Mirror on (2,2) at (0.00, -1.00)", show);
            Assert.Contains("Mirror on (6,6) at (0.00, 1.00)", show);
            Assert.Contains("Prism on (2,6) at (-2.00, 0.00)", show);
        }

        // Card 0 sits on (2,2) first; card 1 is then dropped on the cell. (-2,-2) is under the inventory panel.
        [Theory]
        [InlineData(4, 4, "BASE ZONE IS RESERVED")]
        [InlineData(2, 2, "CELL IS OCCUPIED")]
        [InlineData(9, 4, "OUTSIDE THE GRID")]
        [InlineData(-2, -2, "MOVE ONTO THE GRID")]
        public void RefusedDrop_ShowsItsReasonWhileDragging_LeavesNoElement_AndTheCardGoesBack(int col, int row, string reason)
        {
            UnityHost.Reset();
            CoreScene scene = CoreScene.Load();
            var shell = new CommandShell(scene);
            // Card 0 occupies (2,2) before card 1 is dropped.
            shell.Execute("place 0 2 2");
            OpticalInventoryCard card = scene.Cards[1];

            Assert.Contains($"refused on ({col},{row}): {reason}; the card went back", shell.Execute($"place 1 {col} {row}"));

            Assert.Equal(Idle, scene.Feedback.text);
            Assert.False(scene.Placement.HasActiveInteraction);
            Assert.Equal("Mirror", Assert.Single(Visuals()).name);
            // The refused drop consumed nothing.
            Assert.Equal(new[] { 1, 1 }, scene.Session.Inventory.Items.Select(item => item.Amount));
            Assert.True(card.gameObject.activeSelf);
            // The card's visual is back under the card, at its rest position.
            var visual = CoreScene.Get<RectTransform>(card, "_visualRoot");
            Assert.Same(card.transform, visual.parent);
            Assert.Equal(Vector2.zero, visual.anchoredPosition);
        }

        // The preview follows the pointer from cell to cell, is disarmed on a refused cell, goes off the grid, and the
        // drop off the cell's centre snaps onto it.
        [Fact]
        public void DragPreview_FollowsThePointer_AndTheDropSnapsToTheCell()
        {
            UnityHost.Reset();
            CoreScene scene = CoreScene.Load();
            OpticalInventoryCard card = scene.Cards[2];
            var slot = (RectTransform)card.transform;
            // Starts the drag at the card's centre on screen.
            card.OnBeginDrag(Pointer(slot.TransformPoint(slot.rect.center)));
            var free = new Vector2Int(6, 3);

            DragTo(card, ScreenOf(scene, free));
            PlacedOpticalVisual preview = Assert.Single(Visuals());
            Assert.Equal(("Prism Preview", true), (preview.name, preview.IsPreview));
            Assert.Equal(scene.Battlefield.CellToWorld(free), preview.transform.position);
            // A valid cell arms the preview's collider, and a refused cell disables it.
            Assert.True(preview.GetComponentInChildren<Collider2D>().enabled);
            Assert.Equal("RELEASE TO PLACE", scene.Feedback.text);

            // (4,3) lies in the base zone. The same preview object moves there rather than a new
            // one being made.
            DragTo(card, ScreenOf(scene, new Vector2Int(4, 3)));
            Assert.Same(preview, Assert.Single(Visuals()));
            Assert.Equal(scene.Battlefield.CellToWorld(new Vector2Int(4, 3)), preview.transform.position);
            Assert.False(preview.GetComponentInChildren<Collider2D>().enabled);
            Assert.Equal("BASE ZONE IS RESERVED", scene.Feedback.text);

            // Off the grid, the preview is removed.
            DragTo(card, ScreenOf(scene, new Vector2Int(12, 3)));
            Assert.Empty(Visuals());
            Assert.Equal("OUTSIDE THE GRID", scene.Feedback.text);

            // A drop 20 by 8 pixels off the cell's centre still lands on (6,3).
            Vector2 offCentre = ScreenOf(scene, free) + new Vector2(20f, 8f);
            DragTo(card, offCentre);
            card.OnEndDrag(Pointer(offCentre));
            PlacedOpticalVisual placed = Assert.Single(Visuals());
            Assert.Equal(("Prism", false), (placed.name, placed.IsPreview));
            Assert.Equal(scene.Battlefield.CellToWorld(free), placed.transform.position);
        }

        [Fact]
        public void OutsidePreparation_TheCardDoesNotMove_AndTheNextPreparationOpensItAgain()
        {
            UnityHost.Reset();
            CoreScene scene = CoreScene.Load();
            var shell = new CommandShell(scene);
            // END TURN leaves Preparation.
            scene.EndTurnButton.OnPointerClick(new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left });
            Assert.NotEqual(BattlePhase.Preparation, scene.Turns.Phase);

            Assert.Contains("the card does not move (placement is closed)", shell.Execute("place 0 6 3"));
            Assert.Empty(Visuals());
            Assert.False(scene.Placement.HasActiveInteraction);
            Assert.True(scene.Cards[0].gameObject.activeSelf);

            // Runs up to 3600 frames until the next Preparation opens.
            for (int frame = 0; frame < 3600 && scene.Turns.Phase != BattlePhase.Preparation; frame++)
            {
                UnityHost.RunFrame();
            }

            Assert.Contains("placed Mirror on (6,3)", shell.Execute("place 0 6 3"));
        }

        [Fact]
        public void LevelThatDoesNotConsume_KeepsTheCardAndItsAmount()
        {
            UnityHost.Reset();
            CoreScene scene = CoreScene.Load("level.2");
            var shell = new CommandShell(scene);

            Assert.Equal(2, scene.Cards.Length);
            // Card 0 is placed twice because this level does not consume, so the amounts stay at 2
            // and 1.
            Assert.Contains("placed Mirror on (0,0)", shell.Execute("place 0 0 0"));
            Assert.Contains("placed Mirror on (7,1)", shell.Execute("place 0 7 1"));

            Assert.True(scene.Cards[0].gameObject.activeSelf);
            Assert.Equal(new[] { 2, 1 }, scene.Session.Inventory.Items.Select(item => item.Amount));
            Assert.Equal(2, scene.Placement.PlacedCount);
        }

        // Mirror icon: backing diamond, mirror bar, glint (3 quads). Prism icon: backing diamond, two triangles.
        [Fact]
        public void Cards_ShowTheDefinitionsNameCategoryAccentAndIcon()
        {
            UnityHost.Reset();
            CoreScene scene = CoreScene.Load();
            OpticalInventoryCard[] cards = scene.Cards;

            Assert.Equal(new[] { "MIRROR", "MIRROR", "PRISM" }, cards.Select(c => CoreScene.Get<Text>(c, "_nameLabel").text));
            Assert.Equal(new[] { "REFLECTOR", "REFLECTOR", "SPLITTER" }, cards.Select(c => CoreScene.Get<Text>(c, "_categoryLabel").text));
            Assert.All(cards, c => Assert.Equal(c.Definition.AccentColor, CoreScene.Get<Image>(c, "_accentImage").color));
            var meshes = cards.Select(c => CoreScene.Get<OpticalCardIconGraphic>(c, "_iconGraphic").LastMesh)
                .Select(mesh => (mesh.currentVertCount, mesh.currentIndexCount));
            // A quad has 4 vertices and 6 indices, and a triangle has 3 of each. The mirror's 3
            // quads make 12 and 18. The prism's diamond and two triangles make 4 + 3 + 3 = 10 and
            // 6 + 3 + 3 = 12.
            Assert.Equal(new[] { (12, 18), (12, 18), (10, 12) }, meshes);
        }

        [Fact]
        public void WithReducedMotion_APlacedCardIsStillConsumed()
        {
            UnityHost.Reset();
            CoreScene scene = CoreScene.Load();
            // A private field on the placement controller, set by name.
            CoreScene.Set(scene.Placement, "_reducedMotion", true);

            Assert.Contains("placed Mirror on (2,2)", new CommandShell(scene).Execute("place 0 2 2"));
            Assert.False(scene.Cards[0].gameObject.activeSelf);
        }

        /// <summary>
        /// Returns active visuals only, in instance-id order.
        /// </summary>
        private static PlacedOpticalVisual[] Visuals() =>
            Object.FindObjectsByType<PlacedOpticalVisual>(FindObjectsInactive.Exclude, FindObjectsSortMode.InstanceID);

        /// <summary>
        /// Maps the cell to the placement root's local point, then to world space, then to the
        /// screen.
        /// </summary>
        private static Vector2 ScreenOf(CoreScene scene, Vector2Int cell) =>
            scene.Camera.WorldToScreenPoint(scene.Battlefield.PlacementRoot.TransformPoint(scene.Battlefield.Layout.GridPointToLocal(cell)));

        // One pointer move as the event system delivers it, then a frame (destroyed previews go at its end).
        private static void DragTo(OpticalInventoryCard card, Vector2 screen)
        {
            card.OnDrag(Pointer(screen));
            UnityHost.RunFrame();
        }

        private static PointerEventData Pointer(Vector2 position) =>
            new PointerEventData(EventSystem.current) { position = position, button = PointerEventData.InputButton.Left };
    }
}
