/*
 * Places the active direct children of this object on a 3D grid by writing their localPosition.
 * UpdateLayout first refills childObjects in sibling order. ArrangeObjects then turns each index
 * into a cell with GetGridPosition and into a position with CalculateObjectPosition, which reads
 * startCorner through the two alignment helpers. The layout reruns from Update while autoUpdate is
 * on, and also from the context menu, Configure, AutoSizeFromSprites, AddObjectToGrid and
 * RemoveObjectFromGrid. ExecuteInEditMode makes Update run in the editor too.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Client.Scripts.Util.UI
{
    /// <summary>
    /// 3D Grid Layout component for Unity 3D space
    /// </summary>
    [ExecuteInEditMode]
    public class GridLayout3D : MonoBehaviour
    {
        [Header("Layout Options")]
        [SerializeField] private StartCorner startCorner = StartCorner.UpperLeft;
        /// <summary>
        /// Horizontal fills a row of `columns` items before starting the next row. Vertical fills a
        /// column of `columns` items first, so `columns` then means items per column.
        /// </summary>
        [SerializeField] private StartAxis startAxis = StartAxis.Horizontal;
        /// <summary>
        /// When on, a short last line is shifted by half of its missing span so it sits centred
        /// against the full lines.
        /// </summary>
        [SerializeField] private bool centerIncompleteLines = false;
        /// <summary>
        /// Relays out in the editor outside play mode, whatever autoUpdate is set to.
        /// </summary>
        [SerializeField] private bool updateInEditMode = false;

        [Header("Grid Settings")]
        [SerializeField] private int columns = 3;
        /// <summary>
        /// Footprint of one cell; it is added to spacing to get the step between neighbouring
        /// cells. AutoSizeFromSprites can overwrite it.
        /// </summary>
        [SerializeField] private Vector3 cellSize = new Vector3(1f, 1f, 1f);
        /// <summary>
        /// The z component is not used inside a row; it pushes each successive row further along z.
        /// </summary>
        public Vector3 spacing = new Vector3(0.1f, 0.1f, 0f);
        /// <summary>
        /// Centres the grid on the local origin on both axes, whatever startCorner is.
        /// </summary>
        [SerializeField] private bool centerGrid = true;
        
        [Header("Auto Update")]
        [SerializeField] private bool autoUpdate = true;
        
        /// <summary>
        /// Reused buffer that GetChildObjects refills on every layout pass.
        /// </summary>
        private List<Transform> childObjects = new List<Transform>();
        
        private void Update()
        {
            if (autoUpdate)
            {
                UpdateLayout();
            }

            if (!Application.isPlaying && updateInEditMode)
            {
                UpdateLayout();
            }
        }
        
        [ContextMenu("Update Layout")]
        public void UpdateLayout()
        {
            GetChildObjects();
            ArrangeObjects();
        }
        
        /// <summary>
        /// Sets up the grid from code. A column count below 1 becomes 1. It turns autoUpdate off,
        /// so the values are laid out once here, and later child changes need an explicit
        /// UpdateLayout.
        /// </summary>
        public void Configure(int columnsCount, Vector3 cellSizeValue, Vector3 spacingValue)
        {
            columns = Mathf.Max(1, columnsCount);
            cellSize = cellSizeValue;
            spacing = spacingValue;
            autoUpdate = false;

            UpdateLayout();
        }
        
        private void GetChildObjects()
        {
            childObjects.Clear();

            // Enumerating a Transform yields only direct children, in sibling order, and that
            // order fixes each child's grid index.
            foreach (Transform child in transform)
            {
                // activeSelf ignores the parents, so a child whose own flag is on is laid out even
                // under an inactive ancestor.
                if (child.gameObject.activeSelf) childObjects.Add(child);
            }
        }
        
        private void ArrangeObjects()
        {
            if (childObjects.Count == 0 || columns <= 0) return;
            
            // Example: 7 children with 3 columns give ceil(7/3) = 3 rows, and the last row holds
            // one item.
            int rows = Mathf.CeilToInt((float)childObjects.Count / columns);
            
            for (int i = 0; i < childObjects.Count; i++)
            {
                Vector2Int gridPos = GetGridPosition(i);
                Vector3 position = CalculateObjectPosition(gridPos, rows, childObjects.Count);
                childObjects[i].localPosition = position;
            }
        }
        
        /// <summary>
        /// Maps a flat index to (x, y) cell coordinates. Example with columns 3 and index 7:
        /// Horizontal gives x = 1, y = 2, and Vertical gives y = 1, x = 2.
        /// </summary>
        private Vector2Int GetGridPosition(int index)
        {
            int x, y;
            
            if (startAxis == StartAxis.Horizontal)
            {
                x = index % columns;
                y = index / columns;
            }
            else
            {
                y = index % columns;
                x = index / columns;
            }
            
            return new Vector2Int(x, y);
        }
        
        /// <summary>
        /// Builds a local position from three parts: a centred or zero start offset, an optional
        /// shift for a short last line, and the aligned index times the cell step. Y decreases as
        /// rows go down. Example: 3 columns and 3 rows with cell 1 and spacing 0.1 give a step of
        /// 1.1, startX -1.1 and startY 1.1, so cell (0,0) lands at (-1.1, 1.1, 0).
        /// </summary>
        private Vector3 CalculateObjectPosition(Vector2Int gridPos, int rows, int totalCount)
        {
            float cellWidth = cellSize.x + spacing.x;
            float cellHeight = cellSize.y + spacing.y;
            
            // In Vertical mode the roles swap: the count along x is the number of filled columns
            // (rows), and the count along y is columns.
            int mainAxisCount = (startAxis == StartAxis.Horizontal) ? columns : rows;
            int crossAxisCount = (startAxis == StartAxis.Horizontal) ? rows : columns;
            
            if (mainAxisCount <= 0 || crossAxisCount <= 0) return Vector3.zero;
            
            bool useHorizontalCenter = centerGrid || (GetHorizontalAlignment() == HorizontalAlignment.Center);
            bool useVerticalCenter = centerGrid || (GetVerticalAlignment() == VerticalAlignment.Middle);
            
            // With centering, the first cell sits half of (count - 1) steps left of the origin,
            // and the first row sits as far above it. Without centering, the grid starts at the
            // origin and grows right and down.
            float startX = useHorizontalCenter ? -(mainAxisCount - 1) * cellWidth / 2f : 0f;
            float startY = useVerticalCenter ? (crossAxisCount - 1) * cellHeight / 2f : 0f;
            
            int activeMainAxisCount = mainAxisCount;
            int activeCrossAxisCount = crossAxisCount;
            float offsetX = 0f, offsetY = 0f;
            
            if (centerIncompleteLines)
            {
                if (startAxis == StartAxis.Horizontal)
                {
                    // Example: 7 items in 3 columns leave 1 item in row 2, so offsetX = (2.2 - 0)
                    // / 2 = 1.1. Added to startX -1.1, this puts that single item at x = 0.
                    int itemsInCurrentRow = GetItemsInLine(gridPos.y, columns, totalCount);
                    if (itemsInCurrentRow > 0 && itemsInCurrentRow < mainAxisCount)
                    {
                        activeMainAxisCount = itemsInCurrentRow;
                        float fullWidth = (mainAxisCount - 1) * cellWidth;
                        float currentWidth = (itemsInCurrentRow - 1) * cellWidth;
                        offsetX = (fullWidth - currentWidth) / 2f;
                    }
                }
                else
                {
                    // In Vertical mode the line is a column indexed by gridPos.x and holds up to
                    // `columns` items, so the shift is applied downward through offsetY.
                    int itemsInCurrentColumn = GetItemsInLine(gridPos.x, columns, totalCount);
                    if (itemsInCurrentColumn > 0 && itemsInCurrentColumn < crossAxisCount)
                    {
                        activeCrossAxisCount = itemsInCurrentColumn;
                        float fullHeight = (crossAxisCount - 1) * cellHeight;
                        float currentHeight = (itemsInCurrentColumn - 1) * cellHeight;
                        offsetY = (fullHeight - currentHeight) / 2f;
                    }
                }
            }
            
            // Clamping keeps the index inside the active line. Right and Lower alignments mirror
            // it so filling starts from the far side; for example, index 0 of 3 becomes 2.
            int alignedGridX = GetAlignedColumnIndex(gridPos.x, activeMainAxisCount);
            int alignedGridY = GetAlignedRowIndex(gridPos.y, activeCrossAxisCount);
            
            float posX = startX + offsetX + alignedGridX * cellWidth;
            float posY = startY - offsetY - alignedGridY * cellHeight;
            // Each row is offset along z by spacing.z, so rows can step in depth.
            float posZ = alignedGridY * spacing.z;
            
            return new Vector3(posX, posY, posZ);
        }
        
        private int GetItemsInLine(int lineIndex, int itemsPerLine, int totalCount)
        {
            return Mathf.Clamp(totalCount - lineIndex * itemsPerLine, 0, itemsPerLine);
        }
        
        private int GetAlignedColumnIndex(int columnIndex, int columnCount)
        {
            switch (GetHorizontalAlignment())
            {
                case HorizontalAlignment.Left: return Mathf.Clamp(columnIndex, 0, Mathf.Max(columnCount - 1, 0));
                case HorizontalAlignment.Right: return Mathf.Clamp(columnCount - 1 - columnIndex, 0, Mathf.Max(columnCount - 1, 0));
                case HorizontalAlignment.Center: return Mathf.Clamp(columnIndex, 0, Mathf.Max(columnCount - 1, 0));
                default: return Mathf.Clamp(columnIndex, 0, Mathf.Max(columnCount - 1, 0));
            }
        }
        
        private int GetAlignedRowIndex(int rowIndex, int rowCount)
        {
            switch (GetVerticalAlignment())
            {
                case VerticalAlignment.Upper: return Mathf.Clamp(rowIndex, 0, Mathf.Max(rowCount - 1, 0));
                case VerticalAlignment.Lower: return Mathf.Clamp(rowCount - 1 - rowIndex, 0, Mathf.Max(rowCount - 1, 0));
                case VerticalAlignment.Middle: return Mathf.Clamp(rowIndex, 0, Mathf.Max(rowCount - 1, 0));
                default: return Mathf.Clamp(rowIndex, 0, Mathf.Max(rowCount - 1, 0));
            }
        }
        
        /// <summary>
        /// Maps the nine startCorner values to a side. Any value outside the enum falls through to
        /// Right, which mirrors column indices.
        /// </summary>
        private HorizontalAlignment GetHorizontalAlignment()
        {
            switch (startCorner)
            {
                case StartCorner.UpperLeft:
                case StartCorner.LowerLeft:
                case StartCorner.MiddleLeft:
                    return HorizontalAlignment.Left;
                case StartCorner.UpperCenter:
                case StartCorner.MiddleCenter:
                case StartCorner.LowerCenter:
                    return HorizontalAlignment.Center;
                case StartCorner.UpperRight:
                case StartCorner.LowerRight:
                case StartCorner.MiddleRight:
                default:
                    return HorizontalAlignment.Right;
            }
        }
        
        /// <summary>
        /// Any value outside the enum falls through to Middle, which, like centerGrid, turns
        /// vertical centering on.
        /// </summary>
        private VerticalAlignment GetVerticalAlignment()
        {
            switch (startCorner)
            {
                case StartCorner.UpperLeft:
                case StartCorner.UpperRight:
                case StartCorner.UpperCenter:
                    return VerticalAlignment.Upper;
                case StartCorner.LowerLeft:
                case StartCorner.LowerRight:
                case StartCorner.LowerCenter:
                    return VerticalAlignment.Lower;
                case StartCorner.MiddleLeft:
                case StartCorner.MiddleRight:
                case StartCorner.MiddleCenter:
                default:
                    return VerticalAlignment.Middle;
            }
        }

        private enum HorizontalAlignment { Left, Center, Right }
        private enum VerticalAlignment { Upper, Middle, Lower }

        /// <summary>
        /// Sets cellSize to the largest extent found on each axis separately among active children
        /// with a sprite; for example, sprites of 1x2 and 3x1 give 3x2. Renderer bounds are in
        /// world space, so child scale is included. If no child has a sprite, cellSize is kept and
        /// no relayout runs.
        /// </summary>
        [ContextMenu("Auto Size From Sprites")]
        public void AutoSizeFromSprites()
        {
            GetChildObjects();
            if (childObjects.Count == 0) return;
            
            Vector3 maxSize = Vector3.zero;
            
            foreach (Transform child in childObjects)
            {
                SpriteRenderer spriteRenderer = child.GetComponent<SpriteRenderer>();
                
                if (spriteRenderer != null && spriteRenderer.sprite != null)
                {
                    Bounds bounds = spriteRenderer.bounds;
                    maxSize.x = Mathf.Max(maxSize.x, bounds.size.x);
                    maxSize.y = Mathf.Max(maxSize.y, bounds.size.y);
                    maxSize.z = Mathf.Max(maxSize.z, bounds.size.z);
                }
            }
            
            if (maxSize != Vector3.zero)
            {
                cellSize = maxSize;
                UpdateLayout();
            }
        }
        
        public void AddObjectToGrid(GameObject obj)
        {
            // SetParent keeps the world position, but the relayout right after it overwrites
            // localPosition.
            obj.transform.SetParent(transform);
            UpdateLayout();
        }
        
        public void RemoveObjectFromGrid(GameObject obj)
        {
            // Only a direct child is detached. It moves to the scene root, and the remaining
            // children close up the gap.
            if (obj.transform.parent == transform)
            {
                obj.transform.SetParent(null);
                UpdateLayout();
            }
        }

        /// <summary>
        /// The values are fixed explicitly because Unity serializes enums as numbers, so
        /// renumbering would change what saved components select.
        /// </summary>
        public enum StartCorner
        {
            UpperLeft = 0, UpperRight = 1, LowerLeft = 2, LowerRight = 3,
            UpperCenter = 4, MiddleLeft = 5, MiddleCenter = 6, MiddleRight = 7, LowerCenter = 8
        }

        public enum StartAxis { Horizontal, Vertical }
    }
}
