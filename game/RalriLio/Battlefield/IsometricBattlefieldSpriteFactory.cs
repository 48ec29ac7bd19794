/*
 * Rasterizes an isometric board into one RGBA texture and wraps it in a sprite whose pivot lands
 * on the grid layout's local origin. Create measures the board outline and its offset backdrop,
 * widens that by half the thickest stroke, and picks a pixels-per-unit rate that keeps the texture
 * within the size limit. CreatePixels then samples every texel centre. It maps the local point
 * into grid coordinates, turns distances to the board edges, cell lines, outer border and centre
 * diamond into one-texel anti-aliased coverage, and layers backdrop, surface, grid, border and
 * marker in that order with Composite. The class holds no state, and the caller gets the texture
 * back through an out parameter next to the sprite.
 */
using UnityEngine;

namespace RalriLio.Battlefield
{
    /// <summary>
    ///     Creates the single anti-aliased sprite used for the battlefield mesh, grid lines, borders and center
    ///     marker. Putting these features in one sprite removes the overlap and z-fighting between separate
    ///     meshes while preserving the exact isometric grid geometry.
    /// </summary>
    internal static class IsometricBattlefieldSpriteFactory
    {
        /// <summary>
        /// Fraction of a cell's half width and half height used as the centre diamond's half
        /// extents, so a 2 x 1 cell gives a marker 0.58 wide and 0.29 tall at its tips.
        /// </summary>
        private const float MarkerScale = 0.58f;
        /// <summary>
        /// Transparent texels added on every side of the raster; the size limit below subtracts
        /// twice this so the padded texture still fits.
        /// </summary>
        private const int TexturePadding = 2;

        /// <summary>
        ///     Creates a tightly-sized battlefield texture. Its transparent padding is part of the sprite
        ///     geometry, so resizing the mesh quad leaves every board, line, border and marker pixel stationary.
        /// </summary>
        public static Sprite Create(
            IsometricGridLayout layout,
            bool showGrid,
            float gridLineThickness,
            float borderThickness,
            float centerMarkerThickness,
            int requestedPixelsPerUnit,
            int configuredMaxTextureSize,
            Vector2 backdropOffset,
            Color backdropColor,
            Color surfaceColor,
            Color gridColor,
            Color borderColor,
            Color centerMarkerColor,
            out Texture2D texture)
        {
            // Bounds are in layout local units and cover the board and the shifted backdrop; half
            // the widest stroke is added so strokes centred on the outline are not cut off.
            GetTextureBounds(
                layout,
                backdropOffset,
                Mathf.Max(gridLineThickness, borderThickness, centerMarkerThickness),
                out Vector2 textureOrigin,
                out Vector2 textureMaximum);

            // A reported maximum of zero or less falls back to the configured limit alone.
            int platformMaximum = SystemInfo.maxTextureSize > 0
                ? SystemInfo.maxTextureSize
                : configuredMaxTextureSize;
            // With a configured 4096 and a larger platform limit, this leaves 4096 - 4 - 1 = 4091
            // texels for content, so ceil(size * rate) + 4 stays at or below 4096 even when
            // rounding pushes the ceiling up by one; the result is never below 32 - 5 = 27.
            int maximumSize = Mathf.Max(
                                  32,
                                  Mathf.Min(configuredMaxTextureSize, platformMaximum)) - (TexturePadding * 2) - 1;
            Vector2 localSize = textureMaximum - textureOrigin;
            // Taking the smallest of the three rates fits the longer axis. For example, a 10 x 5
            // unit extent with a requested 256 and 4091 available gives min(256, 409.1, 818.2) =
            // 256, while a 20 x 5 extent gives 204.55.
            float pixelsPerUnit = Mathf.Min(
                requestedPixelsPerUnit,
                maximumSize / localSize.x,
                maximumSize / localSize.y);
            // A zero or negative requested rate would make the texel size and later divisions
            // infinite, so the rate is held at a small positive floor.
            pixelsPerUnit = Mathf.Max(0.01f, pixelsPerUnit);

            // For a 20 unit width at 204.55 per unit this is ceil(4091) + 4 = 4095 texels.
            int width = Mathf.CeilToInt(localSize.x * pixelsPerUnit) + (TexturePadding * 2);
            int height = Mathf.CeilToInt(localSize.y * pixelsPerUnit) + (TexturePadding * 2);
            // Moves the origin outward by exactly the padding, expressed in local units, so texel
            // (0,0) begins at the padded bottom-left corner.
            Vector2 paddedTextureOrigin = textureOrigin - (Vector2.one * (TexturePadding / pixelsPerUnit));

            Color32[] pixels = CreatePixels(
                layout,
                showGrid,
                width,
                height,
                pixelsPerUnit,
                paddedTextureOrigin,
                gridLineThickness,
                borderThickness,
                centerMarkerThickness,
                backdropOffset,
                backdropColor,
                surfaceColor,
                gridColor,
                borderColor,
                centerMarkerColor);

            // No mip chain and sRGB sampling; clamped bilinear filtering makes the transparent
            // padding, not the opposite edge, blend into the border texels.
            texture = new Texture2D(width, height, TextureFormat.RGBA32, false, false)
            {
                name = "Isometric Battlefield Texture",
                hideFlags = HideFlags.HideAndDontSave,
                filterMode = FilterMode.Bilinear,
                wrapMode = TextureWrapMode.Clamp,
                anisoLevel = 0
            };
            texture.SetPixels32(pixels);
            // Uploads without mipmaps and marks the texture no longer readable, which frees the
            // CPU copy, so its pixels cannot be read back afterwards.
            texture.Apply(false, true);

            // The pivot maps the padded bounds' matching texel corner to local (0,0).
            Vector2 pivot = new Vector2(
                -paddedTextureOrigin.x * pixelsPerUnit / width,
                -paddedTextureOrigin.y * pixelsPerUnit / height);
            // FullRect keeps the sprite a plain quad over the whole texture, padding included.
            // Using the raster rate as pixels-per-unit makes one texel span exactly 1 / rate local
            // units, matching the sampling in CreatePixels.
            var sprite = Sprite.Create(
                texture,
                new Rect(0f, 0f, width, height),
                pivot,
                pixelsPerUnit,
                0,
                SpriteMeshType.FullRect);
            // HideAndDontSave keeps both objects out of the hierarchy and out of saved scenes, so
            // whoever holds the sprite and texture must destroy them explicitly.
            sprite.name = "Isometric Battlefield Sprite";
            sprite.hideFlags = HideFlags.HideAndDontSave;
            return sprite;
        }

        /// <summary>
        /// Fills the texture bottom row first, sampling each texel at its centre in local units
        /// starting from the padded origin passed as textureOrigin.
        /// </summary>
        private static Color32[] CreatePixels(
            IsometricGridLayout layout,
            bool showGrid,
            int width,
            int height,
            float pixelsPerUnit,
            Vector2 textureOrigin,
            float gridLineThickness,
            float borderThickness,
            float centerMarkerThickness,
            Vector2 backdropOffset,
            Color backdropColor,
            Color surfaceColor,
            Color gridColor,
            Color borderColor,
            Color centerMarkerColor)
        {
            // Row-major with row 0 at the bottom, the order SetPixels32 expects.
            var pixels = new Color32[width * height];
            float texelSize = 1f / pixelsPerUnit;

            // LocalToGrid multiplies by these inverses, so they are computed once instead of
            // dividing for every texel.
            float inverseCellWidth = 1f / layout.CellSize.x;
            float inverseCellHeight = 1f / layout.CellSize.y;
            // Length of the gradient of either grid coordinate with respect to local position.
            // Dividing a difference in grid units by it approximates distance in local units; a 1
            // x 0.5 cell gives sqrt(1 + 4) ≈ 2.236, so 0.1 grid units ≈ 0.045 local units.
            float gridGradientLength = Mathf.Sqrt(
                inverseCellWidth * inverseCellWidth +
                inverseCellHeight * inverseCellHeight);
            // Local distance covered by one grid unit along a column or row axis, half the cell
            // diagonal; a 1 x 0.5 cell gives 0.5 * sqrt(1.25) ≈ 0.559.
            float gridStepLength = 0.5f * Mathf.Sqrt(
                layout.CellSize.x * layout.CellSize.x +
                layout.CellSize.y * layout.CellSize.y);
            float markerHalfWidth = layout.CellSize.x * 0.5f * MarkerScale;
            float markerHalfHeight = layout.CellSize.y * 0.5f * MarkerScale;
            // The marker outline is where |x| / a + |y| / b = 1; this is that function's gradient
            // length, so dividing its deviation from 1 by it approximates local distance to the
            // diamond edge.
            float markerGradientLength = Mathf.Sqrt(
                1f / (markerHalfWidth * markerHalfWidth) +
                1f / (markerHalfHeight * markerHalfHeight));

            for (int row = 0; row < height; row++)
            {
                // Texel centres sit half a texel in from each texel's lower edge.
                float localY = textureOrigin.y + ((row + 0.5f) * texelSize);
                int rowOffset = row * width;
                for (int column = 0; column < width; column++)
                {
                    var localPoint = new Vector2(
                        textureOrigin.x + ((column + 0.5f) * texelSize),
                        localY);
                    Vector2 gridPoint = LocalToGrid(layout, localPoint, inverseCellWidth, inverseCellHeight);
                    // The backdrop is the same board shape moved by backdropOffset, tested by
                    // moving the sample point the opposite way.
                    Vector2 backdropPoint = LocalToGrid(
                        layout,
                        localPoint - backdropOffset,
                        inverseCellWidth,
                        inverseCellHeight);
                    float backdropCoverage = GetBoardCoverage(
                        layout,
                        backdropPoint,
                        gridGradientLength,
                        pixelsPerUnit);
                    float surfaceCoverage = GetBoardCoverage(
                        layout,
                        gridPoint,
                        gridGradientLength,
                        pixelsPerUnit);

                    // Layers start transparent, and the backdrop goes down before the surface so
                    // the surface covers it wherever they overlap.
                    Color pixel = Color.clear;
                    pixel = Composite(pixel, backdropColor, backdropCoverage);
                    pixel = Composite(pixel, surfaceColor, surfaceCoverage);

                    if (showGrid)
                    {
                        // Cell centres are at integer grid coordinates, so cell boundaries lie on
                        // half-integers; the nearer of the two axes decides the line distance.
                        float edgeDistance = Mathf.Min(
                            DistanceToNearestHalfInteger(gridPoint.x),
                            DistanceToNearestHalfInteger(gridPoint.y));
                        // Scaling by surface coverage keeps interior grid lines from running past
                        // the board edge onto the backdrop.
                        float gridCoverage = GetLineCoverage(
                            edgeDistance / gridGradientLength,
                            gridLineThickness,
                            pixelsPerUnit) * surfaceCoverage;
                        pixel = Composite(pixel, gridColor, gridCoverage);
                    }

                    // The border is drawn whether or not the grid is shown.
                    float borderCoverage = GetBorderCoverage(
                        layout,
                        gridPoint,
                        gridGradientLength,
                        gridStepLength,
                        borderThickness,
                        pixelsPerUnit);
                    pixel = Composite(pixel, borderColor, borderCoverage);

                    // The marker is centred on local (0,0), which is the grid centre, and is drawn
                    // as an outline of the diamond rather than a filled shape.
                    float markerDistance = Mathf.Abs(
                                               (Mathf.Abs(localPoint.x) / markerHalfWidth) +
                                               (Mathf.Abs(localPoint.y) / markerHalfHeight) - 1f) /
                                           markerGradientLength;
                    float markerCoverage = GetLineCoverage(
                        markerDistance,
                        centerMarkerThickness,
                        pixelsPerUnit);
                    pixel = Composite(pixel, centerMarkerColor, markerCoverage);

                    pixels[rowOffset + column] = pixel;
                }
            }

            return pixels;
        }

        /// <summary>
        /// Initial infinities make the first included point set both bounds. Corners arrive as
        /// Vector3 with z = 0 and are narrowed to Vector2.
        /// </summary>
        private static void GetTextureBounds(
            IsometricGridLayout layout,
            Vector2 backdropOffset,
            float maximumThickness,
            out Vector2 minimum,
            out Vector2 maximum)
        {
            Vector3[] corners = GetOutlineCorners(layout);
            minimum = new Vector2(float.PositiveInfinity, float.PositiveInfinity);
            maximum = new Vector2(float.NegativeInfinity, float.NegativeInfinity);

            foreach (Vector3 corner in corners)
            {
                IncludePoint(ref minimum, ref maximum, corner);
                IncludePoint(ref minimum, ref maximum, (Vector2)corner + backdropOffset);
            }

            float lineMargin = maximumThickness * 0.5f;
            minimum -= Vector2.one * lineMargin;
            maximum += Vector2.one * lineMargin;
        }

        private static Vector3[] GetOutlineCorners(IsometricGridLayout layout)
        {
            // Outer corners sit half a cell beyond the first and last cell centres, so they follow
            // the outer cell edges rather than the centres.
            return new[]
            {
                layout.GridPointToLocal(new Vector2(-0.5f, -0.5f)),
                layout.GridPointToLocal(new Vector2(layout.Columns - 0.5f, -0.5f)),
                layout.GridPointToLocal(new Vector2(layout.Columns - 0.5f, layout.Rows - 0.5f)),
                layout.GridPointToLocal(new Vector2(-0.5f, layout.Rows - 0.5f))
            };
        }

        private static void IncludePoint(ref Vector2 minimum, ref Vector2 maximum, Vector2 point)
        {
            minimum = Vector2.Min(minimum, point);
            maximum = Vector2.Max(maximum, point);
        }

        /// <summary>
        /// Inverse of IsometricGridLayout.GridPointToLocal without rounding: column = x / w + y / h
        /// + (Columns - 1) / 2 and row = -x / w + y / h + (Rows - 1) / 2.
        /// </summary>
        private static Vector2 LocalToGrid(
            IsometricGridLayout layout,
            Vector2 localPosition,
            float inverseCellWidth,
            float inverseCellHeight)
        {
            return new Vector2(
                (localPosition.x * inverseCellWidth) +
                (localPosition.y * inverseCellHeight) +
                ((layout.Columns - 1) * 0.5f),
                -(localPosition.x * inverseCellWidth) +
                (localPosition.y * inverseCellHeight) +
                ((layout.Rows - 1) * 0.5f));
        }

        /// <summary>
        /// The signed grid distance to the nearest of the four outer edges is positive inside and
        /// zero on an edge, so a point exactly on the boundary gets coverage 0.5.
        /// </summary>
        private static float GetBoardCoverage(
            IsometricGridLayout layout,
            Vector2 gridPosition,
            float gridGradientLength,
            float pixelsPerUnit)
        {
            float columnDistance = Mathf.Min(
                gridPosition.x + 0.5f,
                (layout.Columns - 0.5f) - gridPosition.x);
            float rowDistance = Mathf.Min(
                gridPosition.y + 0.5f,
                (layout.Rows - 0.5f) - gridPosition.y);
            return GetFillCoverage(
                Mathf.Min(columnDistance, rowDistance) / gridGradientLength,
                pixelsPerUnit);
        }

        /// <summary>
        /// Distances are unsigned, so the border straddles each outer edge, half inside and half
        /// outside the board.
        /// </summary>
        private static float GetBorderCoverage(
            IsometricGridLayout layout,
            Vector2 gridPosition,
            float gridGradientLength,
            float gridStepLength,
            float thickness,
            float pixelsPerUnit)
        {
            float nearestColumnBoundary = Mathf.Min(
                Mathf.Abs(gridPosition.x + 0.5f),
                Mathf.Abs(gridPosition.x - (layout.Columns - 0.5f)));
            float nearestRowBoundary = Mathf.Min(
                Mathf.Abs(gridPosition.y + 0.5f),
                Mathf.Abs(gridPosition.y - (layout.Rows - 0.5f)));

            float columnBoundaryDistance = nearestColumnBoundary / gridGradientLength;
            float rowBoundaryDistance = nearestRowBoundary / gridGradientLength;

            // Only a boundary with containment on the opposite screen axis is the real edge.
            float columnEdgePresence = GetFillCoverage(
                Mathf.Min(gridPosition.y + 0.5f, layout.Rows - 0.5f - gridPosition.y) * gridStepLength,
                pixelsPerUnit);
            // Multiplying by the step length turns containment along the other axis from grid
            // units into local units; half a texel beyond a corner the presence reaches zero,
            // which ends each infinite edge line at the board's corners.
            float rowEdgePresence = GetFillCoverage(
                Mathf.Min(gridPosition.x + 0.5f, layout.Columns - 0.5f - gridPosition.x) * gridStepLength,
                pixelsPerUnit);

            float columnEdgeCoverage = GetLineCoverage(
                                            columnBoundaryDistance,
                                            thickness,
                                            pixelsPerUnit) * columnEdgePresence;
            float rowEdgeCoverage = GetLineCoverage(
                                              rowBoundaryDistance,
                                              thickness,
                                              pixelsPerUnit) * rowEdgePresence;
            // Taking the larger value, rather than adding, keeps the corner where two edges meet
            // from being drawn twice as strong.
            return Mathf.Max(columnEdgeCoverage, rowEdgeCoverage);
        }

        /// <summary>
        /// For 2.3 this is |2.3 - 2 - 0.5| = 0.2, and for any value ending in .5 it is 0.
        /// </summary>
        private static float DistanceToNearestHalfInteger(float value)
        {
            return Mathf.Abs(value - Mathf.Floor(value) - 0.5f);
        }

        /// <summary>
        /// Maps a signed local distance to a one-texel ramp: 0 gives 0.5, plus half a texel gives 1
        /// and minus half a texel gives 0.
        /// </summary>
        private static float GetFillCoverage(float signedDistance, float pixelsPerUnit)
        {
            return Mathf.Clamp01((signedDistance * pixelsPerUnit) + 0.5f);
        }

        /// <summary>
        /// Full coverage within half the thickness with a one-texel fade. With thickness 0.1 and
        /// 100 per unit, distance 0 clamps to 1, 0.05 gives 0.5 and 0.055 gives 0; a thickness of
        /// zero peaks at 0.5 on the exact line.
        /// </summary>
        private static float GetLineCoverage(float distance, float thickness, float pixelsPerUnit)
        {
            return Mathf.Clamp01(((thickness * 0.5f) - distance) * pixelsPerUnit + 0.5f);
        }

        /// <summary>
        /// Straight-alpha source-over blend: drawing alpha-0.5 red over transparent gives alpha 0.5
        /// with pure red colour, because the colour is divided back out by the combined alpha.
        /// </summary>
        private static Color Composite(Color destination, Color source, float coverage)
        {
            float sourceAlpha = Mathf.Clamp01(source.a * coverage);
            // Zero coverage or a fully transparent layer leaves the pixel untouched.
            if (sourceAlpha <= 0f)
            {
                return destination;
            }

            float resultAlpha = sourceAlpha + (destination.a * (1f - sourceAlpha));
            if (resultAlpha <= 0f)
            {
                return Color.clear;
            }

            float destinationAlpha = destination.a * (1f - sourceAlpha);
            return new Color(
                ((source.r * sourceAlpha) + (destination.r * destinationAlpha)) / resultAlpha,
                ((source.g * sourceAlpha) + (destination.g * destinationAlpha)) / resultAlpha,
                ((source.b * sourceAlpha) + (destination.b * destinationAlpha)) / resultAlpha,
                resultAlpha);
        }
    }
}
