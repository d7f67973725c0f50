/*
 * Builds a square grid of cells around the origin and answers two queries on it: the walkable
 * cells within a radius, nearest first, and an A* path between two world points. A cell is blocked
 * when a ray along z hits the Obstacles layer. Both queries build the grid on first use and reuse
 * it afterwards, so cellSize, gridRadius and the obstacles are read only at that moment.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Geoglyph.AStar
{
    /// <summary>
    /// Finds walkable cells and paths between them on a grid centred on (0,0).
    /// </summary>
    public class PathFinder : MonoBehaviour
    {
        /// <summary>Edge length of a cell in metres.</summary>
        public float cellSize = 5f;

        /// <summary>Half the grid's edge length in metres.</summary>
        public float gridRadius = 300f;

        /// <summary>
        /// Index [x, y] is column x, row y, and the cell's centre lies at ((x - _half) * cellSize,
        /// (y - _half) * cellSize).
        /// </summary>
        private Cell[,] _grid;
        private int _half;
        private int _size;

        /// <summary>
        /// The walkable cells whose centre lies within radius of (0,0), nearest first.
        /// </summary>
        public List<Cell> GetCellsInRadius(float radius)
        {
            CreateGrid();
            var cells = new List<Cell>();
            foreach (Cell cell in _grid)
            {
                // Every centre has z = 0, so this is distance in x and y; the grid's extent also
                // bounds the result, whatever the radius.
                if (cell.Walkable && cell.WorldPosition.magnitude <= radius)
                    cells.Add(cell);
            }
            cells.Sort((a, b) => a.WorldPosition.sqrMagnitude.CompareTo(b.WorldPosition.sqrMagnitude));
            return cells;
        }

        /// <summary>
        /// A* from the cell of <paramref name="from"/> to the cell of <paramref name="to"/>:
        /// the cell centres along the way, or null when there is no way.
        /// </summary>
        public List<Vector3> FindPath(Vector3 from, Vector3 to)
        {
            CreateGrid();
            Cell start = CellAt(from);
            Cell goal = CellAt(to);
            // Points outside the grid or on blocked cells give no path.
            if (start == null || goal == null || !start.Walkable || !goal.Walkable)
                return null;

            var cost = new Dictionary<Cell, float> { { start, 0f } };
            var cameFrom = new Dictionary<Cell, Cell>();
            var closed = new HashSet<Cell>();
            var estimate = new Dictionary<Cell, float> { { start, Heuristic(start, goal) } };
            var open = new List<Cell> { start };

            while (open.Count > 0)
            {
                // The open list is scanned for the lowest estimate, which is the cost so far plus
                // the straight distance to the goal; on ties the earliest-added cell wins.
                Cell current = open[0];
                foreach (Cell cell in open)
                {
                    if (estimate[cell] < estimate[current])
                        current = cell;
                }
                open.Remove(current);
                if (current == goal)
                    return Retrace(cameFrom, goal);
                closed.Add(current);

                for (int dx = -1; dx <= 1; dx++)
                {
                    for (int dy = -1; dy <= 1; dy++)
                    {
                        Cell next = Walkable(current.X + dx, current.Y + dy);
                        if ((dx == 0 && dy == 0) || next == null || closed.Contains(next))
                            continue;
                        // A diagonal step needs both orthogonal neighbours it passes to be
                        // walkable, so paths never cut a building's corner.
                        if (dx != 0 && dy != 0 && (Walkable(current.X + dx, current.Y) == null || Walkable(current.X, current.Y + dy) == null))
                            continue;

                        // Straight steps cost cellSize and diagonal ones √2 times that: with 5 m
                        // cells, 5 and about 7.07.
                        float nextCost = cost[current] + ((dx != 0 && dy != 0) ? 1.41421356f : 1f) * cellSize;
                        float known;
                        // A cell already reached at equal or lower cost keeps its route.
                        if (cost.TryGetValue(next, out known) && known <= nextCost)
                            continue;

                        cost[next] = nextCost;
                        cameFrom[next] = current;
                        estimate[next] = nextCost + Heuristic(next, goal);
                        if (!open.Contains(next))
                            open.Add(next);
                    }
                }
            }
            return null;
        }

        private static float Heuristic(Cell a, Cell b)
        {
            return Vector3.Distance(a.WorldPosition, b.WorldPosition);
        }

        private static List<Vector3> Retrace(Dictionary<Cell, Cell> cameFrom, Cell goal)
        {
            var path = new List<Vector3>();
            // Walks cameFrom back from the goal; the start has no entry, so TryGetValue sets cell
            // to null and ends the loop. The reversed list runs from start to goal.
            for (Cell cell = goal; cell != null; cameFrom.TryGetValue(cell, out cell))
                path.Add(cell.WorldPosition);
            path.Reverse();
            return path;
        }

        private Cell CellAt(Vector3 position)
        {
            // Rounds to the nearest centre: with 5 m cells and _half 60, x = 12 gives 2.4, rounded
            // to 2, so index 62 with its centre at 10.
            return Get(Mathf.RoundToInt(position.x / cellSize) + _half, Mathf.RoundToInt(position.y / cellSize) + _half);
        }

        private Cell Get(int x, int y)
        {
            return x >= 0 && y >= 0 && x < _size && y < _size ? _grid[x, y] : null;
        }

        private Cell Walkable(int x, int y)
        {
            Cell cell = Get(x, y);
            return cell != null && cell.Walkable ? cell : null;
        }

        private void CreateGrid()
        {
            if (_grid != null)
                return;

            // With the defaults, _half = ceil(300 / 5) = 60 and _size = 121, so centres run from
            // -300 to 300 on each axis.
            _half = Mathf.CeilToInt(gridRadius / cellSize);
            _size = 2 * _half + 1;
            _grid = new Cell[_size, _size];
            int mask = LayerMask.GetMask("Obstacles");

            for (int x = 0; x < _size; x++)
            {
                for (int y = 0; y < _size; y++)
                {
                    var centre = new Vector3((x - _half) * cellSize, (y - _half) * cellSize, 0f);
                    // The ray starts at z = -10 and runs 20 along +z, so only colliders between z
                    // = -10 and 10 block a cell.
                    bool blocked = Physics.Raycast(new Vector3(centre.x, centre.y, -10f), Vector3.forward, 20f, mask);
                    _grid[x, y] = new Cell(x, y, centre, !blocked);
                }
            }
        }
    }
}
