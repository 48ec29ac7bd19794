// Tests of the shared utility components and SceneLayer.cs, driven as Unity and the event system would.
using System;
using System.Globalization;
using System.Linq;
using Client.Scripts.Util.UI;
using GlassDefender.Example;
using MoreMountains.Feedbacks;
using RalriLio.Common.UI;
using RalriLio.Installers;
using RalriLio.PokerDice.VFX;
using RalriLio.Scenes.Core;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using VContainer;
using Xunit;

namespace GlassDefender.Tests
{
    /// <summary>
    /// Drives the utility components directly, using UnityHost frames and input, fields set by
    /// reflection through CoreScene.Set, and handler calls, without loading the Core scene.
    /// </summary>
    public class UtilitiesTests
    {
        [Fact]
        public void GridLayout3D_PlacesActiveChildrenOnly_AndFollowsAddAndRemove()
        {
            UnityHost.Reset();
            var (grid, layout) = Grid(4, columns: 3);
            // Child 1 is made inactive and moved to (9, 9), so the expected string can show that
            // inactive children are skipped and keep their own position.
            grid.transform.GetChild(1).gameObject.SetActive(false);
            grid.transform.GetChild(1).localPosition = new Vector3(9f, 9f, 9f);
            // Configure lays out two columns of 1x1 cells, centred on the grid, so the three
            // active children fill (-0.5, 0.5), (0.5, 0.5) and (-0.5, -0.5).
            layout.Configure(2, Vector3.one, Vector3.zero);

            Assert.Equal("-0.5,0.5 9,9 0.5,0.5 -0.5,-0.5", Positions(grid));

            var extra = new GameObject("Extra");
            // The added object becomes a child and takes the next free slot, (0.5, -0.5).
            layout.AddObjectToGrid(extra);
            Assert.Equal("0.5,-0.5", Positions(extra.transform));
            // After child 0 is removed, each remaining active child moves up one slot. The
            // inactive child, still at (9, 9), is now listed first.
            layout.RemoveObjectFromGrid(grid.transform.GetChild(0).gameObject);
            Assert.Equal("9,9 -0.5,0.5 0.5,0.5 -0.5,-0.5", Positions(grid));
        }

        [Fact]
        public void GridScroll3D_ScrollsOnWheelOverItsArea_WithinBounds()
        {
            UnityHost.Reset();
            MainCamera();
            var (grid, layout) = Grid(7, columns: 3);
            // Seven children in rows of 3, with 1-unit cells and 0.5 spacing, against a 6x2
            // viewport. The test expects scrolling to stay between -1.75 and 1.75.
            layout.Configure(3, new Vector3(1f, 1f, 0f), new Vector3(0.5f, 0.5f, 0f));
            var scroll = grid.AddComponent<GridScroll3D>();
            CoreScene.Set(scroll, "viewportSize", new Vector2(6f, 2f));
            UnityHost.RunFrames(2);

            // A wheel event at screen (10, 10) falls outside the viewport area and leaves the grid
            // where it is. The same event at the screen centre (400, 300) scrolls it to the top
            // limit, where progress reads 1.
            UnityHost.PointerMove(new Vector2(10f, 10f));
            UnityHost.MouseScroll(new Vector2(0f, 1f));
            UnityHost.RunSeconds(1f);
            Assert.Equal(0f, grid.transform.localPosition.y, 3);

            UnityHost.PointerMove(new Vector2(400f, 300f));
            UnityHost.MouseScroll(new Vector2(0f, 1f));
            UnityHost.RunSeconds(1f);
            Assert.Equal(1.75f, grid.transform.localPosition.y, 2);
            Assert.Equal(1f, scroll.GetScrollProgress(), 2);

            // ScrollToBottom moves the grid to the other limit, -1.75, where progress reads 0.
            scroll.ScrollToBottom();
            UnityHost.RunSeconds(1f);
            Assert.Equal(-1.75f, grid.transform.localPosition.y, 2);
            Assert.Equal(0f, scroll.GetScrollProgress(), 2);

            // A finger's drag scrolls only when it starts over the area (which now sits 1.75 lower).
            UnityHost.SetTouch(true);
            // The drag starting at (10, 10) begins outside the area and is ignored. The drag
            // starting at (400, 200) begins over the lowered area and scrolls back up to 1.75.
            TouchDrag(new Vector2(10f, 10f), new Vector2(10f, 200f));
            Assert.Equal(-1.75f, grid.transform.localPosition.y, 2);
            TouchDrag(new Vector2(400f, 200f), new Vector2(400f, 390f));
            Assert.Equal(1.75f, grid.transform.localPosition.y, 2);
        }

        [Fact]
        public void Converter3DToUIView_RendersIntoRawImageTexture_AndRestoresRenderers()
        {
            UnityHost.Reset();
            var preview = new GameObject("Preview").AddComponent<RawImage>();
            var source = new GameObject("Source");
            var shown = source.AddComponent<SpriteRenderer>();
            shown.sprite = BlankSprite();
            // One renderer is shown and one is disabled, so the restore step can prove that each
            // renderer returns to its own earlier state.
            var hidden = new GameObject("Hidden").AddComponent<SpriteRenderer>();
            hidden.enabled = false;
            hidden.transform.SetParent(source.transform, false);

            var converter = Converter3DToUIView.FromTo(source.transform, preview,
                new Converter3DToUIView.Settings { RenderTextureSize = new Vector2Int(128, 64) });

            Assert.Same(converter.Texture, preview.texture);
            Assert.Equal((128, 64), (preview.texture.width, preview.texture.height));
            // FromTo renders once into a 128x64 texture, sets it on the RawImage, and leaves the
            // source inactive with its shown renderer disabled.
            Assert.Equal(1, UnityHost.GetRenderCount(converter.RenderCamera));
            Assert.False(source.activeSelf);
            Assert.False(shown.enabled);

            converter.RestoreSourceRendererStates();
            Assert.True(shown.enabled);
            Assert.False(hidden.enabled);
            converter.Dispose();
            Assert.True(converter.IsDisposed);
            Assert.Null(source.transform.parent);
        }

        [Fact]
        public void PointToPointEnergyEffect_PlayedOnce_RaisesFinishedAndDestroysItself()
        {
            UnityHost.Reset();
            int finished = 0;
            // At 0.8 seconds the effect is still playing. By 3.8 seconds it has raised Finished
            // once and destroyed its object, which Unity's overloaded == reports as null.
            var effect = PointToPointEnergyEffect.PlayOnce(Vector3.zero, new Vector3(4f, 0f, 0f));
            effect.Finished += () => finished++;

            UnityHost.RunSeconds(0.8f);
            Assert.True(effect.IsPlaying);
            Assert.Equal(0, finished);

            UnityHost.RunSeconds(3f);
            Assert.Equal(1, finished);
            Assert.True(effect == null);
        }

        [Fact]
        public void ButtonFeelFeedbacks_PlaysOnHoverAndClick_OnlyWhileInteractable()
        {
            UnityHost.Reset();
            var buttonObject = new GameObject("Button");
            var feel = buttonObject.AddComponent<ButtonFeelFeedbacks>();
            // The Button is fetched, not added, so it comes onto the object along with
            // ButtonFeelFeedbacks.
            var button = buttonObject.GetComponent<Button>();
            var enter = buttonObject.AddComponent<MMF_Player>();
            var click = new GameObject("Click").AddComponent<MMF_Player>();
            CoreScene.Set(feel, "_hoverEnterFeedback", enter);
            CoreScene.Set(feel, "_clickFeedback", click);
            // An event with no event system is enough here because the handlers are called
            // directly.
            var pointer = new PointerEventData(null) { button = PointerEventData.InputButton.Left };

            feel.OnPointerEnter(pointer);
            Assert.Equal((1, true), (enter.PlayCount, enter.IsPlaying));
            button.OnPointerClick(pointer);
            // The click plays its own feedback and stops the hover feedback.
            Assert.Equal((1, true, false), (click.PlayCount, click.IsPlaying, enter.IsPlaying));

            // Once the button is not interactable, neither hover nor click plays again, and both
            // counts stay at 1.
            button.interactable = false;
            feel.OnPointerEnter(pointer);
            button.OnPointerClick(pointer);
            Assert.Equal((1, 1), (enter.PlayCount, click.PlayCount));
        }

        [Fact]
        public void SceneLayerManager_FromProjectScope_GivesSortingOrdersInLayerOrder()
        {
            UnityHost.Reset();
            var scope = new GameObject("ProjectScope").AddComponent<ProjectScope>();
            var layers = scope.Container.Resolve<ISceneLayerManager>();
            CountLayer world = new CountLayer(3), ui = new CountLayer(2), overlay = new CountLayer(1);

            // The layers are registered out of order, yet each gets its sorting order by index.
            // World takes 0 to 2, Ui starts at 3 after World's 3 orders, and Overlay starts at 5
            // after Ui's 2. Unregistering Ui sets it to -1 and moves Overlay to 3.
            layers.RegisterLayer(SceneLayerIndex.Overlay, overlay);
            layers.RegisterLayer(SceneLayerIndex.World, world);
            layers.RegisterLayer(SceneLayerIndex.Ui, ui);
            Assert.Equal((0, 3, 5), (world.Order, ui.Order, overlay.Order));
            Assert.Same(ui, layers.GetLayer<CountLayer>(SceneLayerIndex.Ui));

            layers.UnregisterLayer(SceneLayerIndex.Ui);
            Assert.Equal((0, -1, 3), (world.Order, ui.Order, overlay.Order));
            Assert.False(layers.TryGetLayer(SceneLayerIndex.Ui, out CountLayer _));
        }

        // Five children, three per line, cells 1x1 without spacing.
        [Theory]
        [InlineData(GridLayout3D.StartCorner.UpperLeft, GridLayout3D.StartAxis.Horizontal, false, false, "0,0 1,0 2,0 0,-1 1,-1")]
        [InlineData(GridLayout3D.StartCorner.LowerRight, GridLayout3D.StartAxis.Horizontal, false, false, "2,-1 1,-1 0,-1 2,0 1,0")]
        [InlineData(GridLayout3D.StartCorner.UpperLeft, GridLayout3D.StartAxis.Vertical, false, false, "0,0 0,-1 0,-2 1,0 1,-1")]
        [InlineData(GridLayout3D.StartCorner.UpperCenter, GridLayout3D.StartAxis.Horizontal, false, false, "-1,0 0,0 1,0 -1,-1 0,-1")]
        [InlineData(GridLayout3D.StartCorner.UpperLeft, GridLayout3D.StartAxis.Horizontal, true, false, "-1,0.5 0,0.5 1,0.5 -1,-0.5 0,-0.5")]
        [InlineData(GridLayout3D.StartCorner.UpperLeft, GridLayout3D.StartAxis.Horizontal, true, true, "-1,0.5 0,0.5 1,0.5 -0.5,-0.5 0.5,-0.5")]
        public void GridLayout3D_CornerAxisAndCentringRules(
            GridLayout3D.StartCorner corner, GridLayout3D.StartAxis axis, bool centerGrid, bool centerIncompleteLines, string expected)
        {
            UnityHost.Reset();
            var (grid, layout) = Grid(5, columns: 3);
            CoreScene.Set(layout, "startCorner", corner);
            CoreScene.Set(layout, "startAxis", axis);
            CoreScene.Set(layout, "centerGrid", centerGrid);
            CoreScene.Set(layout, "centerIncompleteLines", centerIncompleteLines);

            // UpperLeft horizontal fills rows left to right, going down. LowerRight starts on the
            // lower row at column 2 and runs left. centerGrid shifts everything by half of the 3x2
            // block, and centerIncompleteLines also centres the two-item last row on 0.
            layout.Configure(3, Vector3.one, Vector3.zero);

            Assert.Equal(expected, Positions(grid));
        }

        /// <summary>
        /// Makes a grid object with a GridLayout3D, sets its columns field, and adds empty children
        /// at the local origin in index order.
        /// </summary>
        private static (GameObject, GridLayout3D) Grid(int children, int columns)
        {
            var grid = new GameObject("Grid");
            var layout = grid.AddComponent<GridLayout3D>();
            CoreScene.Set(layout, "columns", columns);
            for (int i = 0; i < children; i++)
            {
                new GameObject("Cell" + i).transform.SetParent(grid.transform, false);
            }

            return (grid, layout);
        }

        /// <summary>
        /// Presses and moves across two frames, releases, then runs one more second so the scroll
        /// has time to move.
        /// </summary>
        private static void TouchDrag(Vector2 from, Vector2 to)
        {
            UnityHost.PointerMove(from);
            UnityHost.PointerDown();
            UnityHost.RunFrame();
            UnityHost.PointerMove(to);
            UnityHost.RunFrame();
            UnityHost.PointerUp();
            UnityHost.RunSeconds(1f);
        }

        /// <summary>
        /// Sets an 800x600 screen and an orthographic camera tagged MainCamera at z -10, which maps
        /// the screen points the scroll test uses.
        /// </summary>
        private static void MainCamera()
        {
            UnityHost.SetScreenSize(800, 600);
            var cameraObject = new GameObject("Main Camera") { tag = "MainCamera" };
            cameraObject.AddComponent<Camera>().orthographic = true;
            cameraObject.transform.position = new Vector3(0f, 0f, -10f);
        }

        // "x,y" of the object, or of each child of a grid, space-separated; -0 prints as 0.
        private static string Positions(GameObject grid) =>
            string.Join(" ", grid.transform.Cast<Transform>().Select(Positions));

        /// <summary>
        /// The + 0f is what turns -0 into 0, and InvariantCulture keeps the decimal separator a dot
        /// whatever the machine's culture.
        /// </summary>
        private static string Positions(Transform t) =>
            string.Format(CultureInfo.InvariantCulture, "{0:0.##},{1:0.##}", t.localPosition.x + 0f, t.localPosition.y + 0f);

        /// <summary>
        /// A 32x32 texture at 32 pixels per unit, giving a one-unit square sprite.
        /// </summary>
        private static Sprite BlankSprite() =>
            Sprite.Create(new Texture2D(32, 32), new Rect(0f, 0f, 32f, 32f), new Vector2(0.5f, 0.5f), 32f);

        // A caller's layer that takes `count` sorting orders and remembers the first.
        private sealed class CountLayer : SceneLayer
        {
            private readonly int _count;

            public CountLayer(int count) => _count = count;

            /// <summary>
            /// Stays at int.MinValue until the manager first assigns an order.
            /// </summary>
            public int Order { get; private set; } = int.MinValue;

            /// <summary>
            /// Records the index it is given and returns the next free one, so the manager chains
            /// layers: a 3-order layer given 0 hands back 3.
            /// </summary>
            public override int SetSortingOrder(int index)
            {
                Order = index;
                return index + _count;
            }
        }
    }
}
