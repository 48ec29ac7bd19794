// The board's look in the Core scene: IsometricBattlefield's board sprite and IsometricGroundCapture.
using GlassDefender.Example;
using RalriLio.Battlefield;
using UnityEngine;
using Xunit;

namespace GlassDefender.Tests
{
    public class BoardLookTests
    {
        // Expected sizes worked from the factory's rule: the outline diamond plus the backdrop's 0.12 drop,
        // widened by half the thickest line (0.03), times 64 px per unit, rounded up, plus 2 px padding a side.
        // level.1, 9x9 of 1x0.5: 9.06 x 4.68 units -> 584 x 304; level.2, 8x6: 7.06 x 3.68 units -> 456 x 240.
        [Theory]
        [InlineData(null, 584, 304)]
        [InlineData("level.2", 456, 240)]
        public void StartDrawsTheLevelsBoardIntoOneSprite(string level, int width, int height)
        {
            // Tests share one static world, so each starts by clearing it.
            UnityHost.Reset();
            CoreScene scene = CoreScene.Load(level);
            IsometricBattlefield battlefield = scene.Battlefield;
            Sprite sprite = battlefield.GetComponent<SpriteRenderer>().sprite;
            IsometricGridLayout layout = battlefield.Layout;

            Assert.Equal((width, height), (sprite.texture.width, sprite.texture.height));
            // Two cells near the middle: (4,4) and (3,3) on the 9x9 board, (4,3) and (3,2) on the
            // 8x6. Colours are compared as Color32, so they only need to agree to the byte.
            int midColumn = layout.Columns / 2;
            int midRow = layout.Rows / 2;
            foreach (Vector2Int cell in new[] { new Vector2Int(midColumn, midRow), new Vector2Int(midColumn - 1, midRow - 1) })
            {
                Assert.Equal((Color32)battlefield.SurfaceColor, (Color32)At(sprite, layout.CellToLocal(cell)));
            }

            // Between two neighbouring cells the grid colour lies over the surface: at least half the line's
            // coverage (it is 1.3 px wide, anti-aliased) of its 0.55 alpha, the same share in every channel.
            Color surface = battlefield.SurfaceColor;
            Color grid = battlefield.GridColor;
            Color edge = At(sprite, layout.GridPointToLocal(new Vector2(midColumn + 0.5f, midRow)));
            // Green gives the share and red and blue check it, so grid and surface must differ in
            // green.
            float share = (edge.g - surface.g) / (grid.g - surface.g);
            Assert.InRange(share, grid.a * 0.5f, grid.a + 0.01f);
            Color blend = Color.Lerp(surface, grid, share);
            Assert.Equal(1f, edge.a);
            Assert.True(Mathf.Abs(edge.r - blend.r) < 0.01f && Mathf.Abs(edge.b - blend.b) < 0.01f, $"{edge} is not {grid} over {surface}");

            // Half a cell beyond the west edge, and the texture's corners, are outside the diamond and its backdrop.
            Assert.Equal(0f, At(sprite, layout.GridPointToLocal(new Vector2(-1f, midRow))).a);
            Assert.Equal(0f, sprite.texture.GetPixel(0, 0).a);
            Assert.Equal(0f, sprite.texture.GetPixel(width - 1, height - 1).a);
        }

        [Fact]
        public void GroundCaptureFramesTheSourceAndReleasesOnDisable()
        {
            UnityHost.Reset();
            CoreScene scene = CoreScene.Load();
            var capture = Object.FindFirstObjectByType<IsometricGroundCapture>();
            var source = Object.FindFirstObjectByType<GroundCaptureSource>();
            var target = scene.Battlefield.GetComponent<SpriteRenderer>();
            Camera camera = CoreScene.Get<Camera>(capture, "_captureCamera");
            RenderTexture texture = CoreScene.Get<RenderTexture>(capture, "_renderTexture");

            Assert.NotNull(camera);
            Assert.True(texture.IsCreated());
            Assert.Same(texture, camera.targetTexture);
            // The capture camera renders the ground layer alone. The main camera leaves that layer
            // out but keeps layer 0.
            Assert.Equal(1 << CoreScene.GroundLayer, camera.cullingMask);
            Assert.Equal(0, scene.Camera.cullingMask & (1 << CoreScene.GroundLayer));
            Assert.NotEqual(0, scene.Camera.cullingMask & 1);

            // Every corner of the source's bounds is in view, and the widest one near the edge (framing padding 1.03).
            Bounds bounds = source.GetComponent<SpriteRenderer>().bounds;
            float widest = 0f;
            // Bits 0, 1 and 2 of i pick min or max for x, y and z; i = 5 gives (max.x, min.y,
            // max.z).
            for (int i = 0; i < 8; i++)
            {
                Vector3 corner = new Vector3((i & 1) == 0 ? bounds.min.x : bounds.max.x, (i & 2) == 0 ? bounds.min.y : bounds.max.y,
                    (i & 4) == 0 ? bounds.min.z : bounds.max.z);
                Vector3 screen = camera.WorldToScreenPoint(corner);
                // Screen pixels become distance from the view centre, 0 at the centre and 1 at the
                // edge: 1440 of 1920 px gives 0.5.
                float x = Mathf.Abs(screen.x / camera.pixelWidth * 2f - 1f);
                float y = Mathf.Abs(screen.y / camera.pixelHeight * 2f - 1f);
                Assert.True(x <= 1f && y <= 1f && screen.z > camera.nearClipPlane, $"corner {corner} at {screen}");
                widest = Mathf.Max(widest, Mathf.Max(x, y));
            }

            // 1 / 1.03 is about 0.971, so the farthest corner sits about 97% of the way to the
            // edge.
            Assert.InRange(widest, 1f / 1.03f - 0.001f, 1f / 1.03f + 0.001f);

            var block = new MaterialPropertyBlock();
            target.GetPropertyBlock(block);
            Assert.Same(texture, block.GetTexture("_GroundTexture"));
            Assert.Equal(scene.Battlefield.SurfaceColor.linear, block.GetColor("_SurfaceColor"));
            Assert.Equal(scene.Battlefield.GridColor.linear, block.GetColor("_GridColor"));

            capture.enabled = false;
            // A frame runs so that whatever is destroyed on disable is gone before the checks.
            UnityHost.RunFrame();

            target.GetPropertyBlock(block);
            Assert.True(block.isEmpty);
            Assert.False(texture.IsCreated());
            // Unity's == reports a destroyed object as null even though the reference is still
            // held.
            Assert.True(camera == null && texture == null, "the capture camera and render texture are destroyed");
        }

        // The texel under a point in the sprite's local space (the pivot is local 0,0).
        private static Color At(Sprite sprite, Vector3 local) =>
            sprite.texture.GetPixel(Mathf.FloorToInt(sprite.pivot.x + local.x * sprite.pixelsPerUnit),
                Mathf.FloorToInt(sprite.pivot.y + local.y * sprite.pixelsPerUnit));
    }
}
