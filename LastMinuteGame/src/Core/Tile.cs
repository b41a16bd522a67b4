/*
 * Represents one grid cell of a GameMap, keyed by its Point in Map.Tiles. A cell holds up to one
 * floor, wall, corner, static piece and dynamic item, each as an Entity. The Add methods build
 * these entities together with their bounding boxes, while SpawnDynamic and DestroyDynamic place
 * and remove the movable item and the Use action it brings. Selection is one highlight shared
 * across the layers and owned by the top layer present, in the order Dynamic, Static, Floor; the
 * Dynamic setter moves the flag when an item arrives or leaves. The neighbour properties look up
 * adjacent cells in the shared map dictionary.
 */
using LastMinuteGame.Game;
using LastMinuteGame.Physics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace LastMinuteGame.Core
{
    public class Tile
    {
        protected Entity dynamic;

        public GameMap Map { get; private set; }
        public Point Position { get; protected set; }
        public Entity Floor { get; protected set; }
        public Entity Static { get; protected set; }
        public Entity Dynamic
        {
            get
            {
                return dynamic;
            }
            // Moving the flag keeps the highlight on the same cell. Placing an item takes the flag
            // from Static, or from Floor if there is no static piece or it is a Mirror, as in
            // Selected, and clears it there. Removing an item hands its flag back down in the same
            // order. Assigning null when no item is held changes only the field.
            protected set
            {
                if (value == null)
                {
                    // if removing, transfer selected
                    if (dynamic != null)
                    {
                        if (Static != null && Static.Name != "Mirror")
                        {
                            Static.Selected = dynamic.Selected;
                        }
                        else if (Floor != null)
                        {
                            Floor.Selected = dynamic.Selected;
                        }
                    }
                }
                else
                {
                    // if adding, transfer selected
                    if (Static != null && Static.Name != "Mirror")
                    {
                        value.Selected = Static.Selected;
                        Static.Selected = false;
                    }
                    else if (Floor != null)
                    {
                        value.Selected = Floor.Selected;
                        Floor.Selected = false;
                    }
                }

                this.dynamic = value;
            }
        }
        public Entity Wall { get; protected set; }
        public Entity Corner { get; protected set; }

        /// <summary>
        /// Gives the world position where a dynamic item sits. Each grid step is 10 units and grid
        /// Y maps to negative Z, so cell (2, 3) gives (20, 0, -30). When the static piece is named
        /// Table, the height becomes 8.
        /// </summary>
        public Vector3 DynamicOrigin
        {
            get
            {
                Vector3 result = new Vector3(Position.X * 10, 0, -Position.Y * 10);
                if (Static != null && Static.Name == "Table")
                {
                    result.Y = 8;
                }
                return result;
            }
        }

        public bool CanSpawnDynamic
        {
            get
            {
                // A cell accepts an item only if it has a floor and does not already hold an item.
                return Floor != null && Dynamic == null;
            }
        }

        public bool CanUse
        {
            get
            {
                return Use != null;
            }
        }

        public UseAction Use { get; protected set; }

        public bool CanSelect
        {
            get
            {
                return Floor != null;
            }
        }

        /// <summary>
        /// Reads and writes go to the top layer present: Dynamic, then Static, then Floor. A static
        /// piece named Mirror is skipped, so the floor under it carries the flag. A cell with none
        /// of these layers reads false and ignores writes.
        /// </summary>
        public bool Selected
        {
            get
            {
                if (Dynamic != null)
                    return Dynamic.Selected;
                else if (Static != null && Static.Name != "Mirror")
                    return Static.Selected;
                else if (Floor != null)
                    return Floor.Selected;

                return false;
            }
            set
            {
                if (Dynamic != null)
                    Dynamic.Selected = value;
                else if (Static != null && Static.Name != "Mirror")
                    Static.Selected = value;
                else if (Floor != null)
                    Floor.Selected = value;
            }
        }

        /// <summary>
        /// Unlike Selected, this checks each layer's own flag in the same order and returns the
        /// first layer whose flag is set, or null if none is.
        /// </summary>
        public Entity SelectedEntity
        {
            get
            {
                if (Dynamic != null && Dynamic.Selected)
                    return Dynamic;
                else if (Static != null && Static.Selected)
                    return Static;
                else if (Floor != null && Floor.Selected)
                    return Floor;

                return null;
            }
        }

        /// <summary>
        /// Neighbours are found by offsetting Position, with North as +Y and East as +X.
        /// TryGetValue leaves the result null where no cell exists, such as past the map edge.
        /// </summary>
        public Tile North
        {
            get
            {
                Tile tile;
                Map.Tiles.TryGetValue(Position + new Point(0, 1), out tile);
                return tile;
            }
        }

        public Tile South
        {
            get
            {
                Tile tile;
                Map.Tiles.TryGetValue(Position + new Point(0, -1), out tile);
                return tile;
            }
        }

        public Tile West
        {
            get
            {
                Tile tile;
                Map.Tiles.TryGetValue(Position + new Point(-1, 0), out tile);
                return tile;
            }
        }

        public Tile East
        {
            get
            {
                Tile tile;
                Map.Tiles.TryGetValue(Position + new Point(1, 0), out tile);
                return tile;
            }
        }

        public Tile NorthWest
        {
            get
            {
                Tile tile;
                Map.Tiles.TryGetValue(Position + new Point(-1, 1), out tile);
                return tile;
            }
        }

        public Tile SouthWest
        {
            get
            {
                Tile tile;
                Map.Tiles.TryGetValue(Position + new Point(-1, -1), out tile);
                return tile;
            }
        }

        public Tile NorthEast
        {
            get
            {
                Tile tile;
                Map.Tiles.TryGetValue(Position + new Point(1, 1), out tile);
                return tile;
            }
        }

        public Tile SouthEast
        {
            get
            {
                Tile tile;
                Map.Tiles.TryGetValue(Position + new Point(1, -1), out tile);
                return tile;
            }
        }

        public Tile(GameMap map, Point position)
        {
            Map = map;
            Position = position;
        }

        /// <summary>
        /// Places e only when CanSpawnDynamic holds, and the Dynamic setter then moves the
        /// selection flag onto it. If e is IUsable, its Use action becomes the cell's own, so
        /// CanUse turns true. Returns whether e was placed.
        /// </summary>
        public bool SpawnDynamic(Entity e)
        {
            bool result = false;

            if (CanSpawnDynamic)
            {
                Dynamic = e;
                result = true;

                if (e is IUsable usable)
                {
                    Use = usable.Use;
                }
            }

            return result;
        }

        /// <summary>
        /// Entity.Destroy leaves the item's Selected flag as it is, so the null assignment that
        /// follows can still pass that flag down to Static or Floor. When no item is held, the call
        /// only clears Use.
        /// </summary>
        public void DestroyDynamic()
        {
            this.Dynamic?.Destroy();
            Use = null;
            Dynamic = null;
        }

        /// <summary>
        /// Each Add method replaces any entity already in its layer and builds a bounding box from
        /// the given model and transform. Only Floor and Static are given a Name.
        /// </summary>
        public void AddFloor(Transform transform, Model model)
        {
            this.Floor = new Entity(Map.Game, transform, model) { Name="Floor" };

            this.Floor.CreateBoundingBox();
        }

        public void AddWall(Transform transform, Model model)
        {
            this.Wall = new Entity(Map.Game, transform, model);
            this.Wall.CreateBoundingBox();
        }

        public void AddCorner(Transform transform, Model model)
        {
            this.Corner = new Entity(Map.Game, transform, model);
            this.Corner.CreateBoundingBox();
        }

        public void AddStatic(Transform transform, Model model, string name)
        {
            this.Static = new Entity(Map.Game, transform, model) { Name = name };
            this.Static.CreateBoundingBox();
        }
    }
}
