using UnityEngine;

namespace Geoglyph.AStar
{
    /// <summary>
    /// A square of the path finding grid.
    /// </summary>
    public class Cell
    {
        /// <summary>
        /// Creates the cell at grid column x, row y.
        /// </summary>
        public Cell(int x, int y, Vector3 worldPosition, bool walkable)
        {
            X = x;
            Y = y;
            WorldPosition = worldPosition;
            Walkable = walkable;
        }

        /// <summary>Grid column.</summary>
        public int X { get; private set; }

        /// <summary>Grid row.</summary>
        public int Y { get; private set; }

        /// <summary>The cell's centre in the world (z = 0).</summary>
        public Vector3 WorldPosition { get; private set; }

        /// <summary>False where a building lies.</summary>
        public bool Walkable { get; private set; }
    }
}
