/*
 * Builds the tile grid for both arena halves from MapData and keeps a tile list for each half. The
 * first half uses columns 0 to Width - 1 and the second uses columns Width + 4 to 2 * Width + 3,
 * leaving four empty columns between them; both span rows 0 to Depth - 1. LoadMap gives every tile
 * of both halves a floor, then adds walls, corners and tables, placing each piece at ten world
 * units per tile, with columns along +x and rows along -z. Tiles1 and Tiles2 are filtered from
 * Tiles lazily and rebuilt only after AddTile marks them dirty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Graphics.PackedVector;
using LastMinuteGame.GUI;
using Microsoft.Xna.Framework.Input;
using LastMinuteGame.Physics;
using LastMinuteGame.Game.Behaviour;
using LastMinuteGame.Core;
using MapPipeline;

namespace LastMinuteGame.Game
{
	public class GameMap
	{
		/// <summary>
		/// Cached per-half views of Tiles, kept current through the dirty flags below.
		/// </summary>
		private List<Tile> tiles1;
		private List<Tile> tiles2;

		/// <summary>
		/// Both start true so that the first read builds the list. Only AddTile sets them again, so
		/// tiles added or removed through Tiles directly do not reach the cached lists.
		/// </summary>
		private bool tiles1Dirty = true;
		private bool tiles2Dirty = true;

		/// <summary>
		/// Width counts the tiles per half along x; Depth counts the rows and is taken from the map
		/// data's Height.
		/// </summary>
		public int Width { get; set; }
		public int Depth { get; set; }

		public List<Tile> Tiles1
		{
			get
			{
				if (tiles1Dirty)
				{
                    tiles1 = Tiles.Where(pt => IsTile1(pt.Key)).Select(t => t.Value).ToList();
                    tiles1Dirty = false;
                }
				return tiles1;
			}
		}
		public List<Tile> Tiles2
		{
			get
			{
				if (tiles2Dirty)
				{
                    tiles2 = Tiles.Where(pt => IsTile2(pt.Key)).Select(t => t.Value).ToList();
                    tiles2Dirty = false;
				}
				return tiles2;
			}
		}

		public LastMinuteGame Game { get; private set; }

		public Dictionary<Point, Tile> Tiles { get; internal set; } = new Dictionary<Point, Tile>();

	

		/// <summary>
		/// The numbered models belong to the second half: floor, wall and table go to the first
		/// half, and floor2, wall2 and table2 go to the second.
		/// </summary>
		public GameMap(LastMinuteGame game, MapData data, Model floor, Model floor2, Model wall, Model wall2, Model table, Model table2)
		{
			Game = game;

			Width = data.Width;
			Depth = data.Height;

			LoadMap(data, floor, floor2, wall, wall2, table,table2);
		}

		/// <summary>
		/// Replaces any tile already at coord with a new one. Coordinates in the gap between the
		/// halves, or outside both, are stored but belong to neither list, so no flag changes.
		/// </summary>
		public Tile AddTile(Point coord)
		{
			Tiles[coord] = new Tile(this, coord);

		    if (IsTile1(coord))
		    {
		        tiles1Dirty = true;
		    }
		    else if (IsTile2(coord))
		    {
		        tiles2Dirty = true;
		    }

            return Tiles[coord];
		}

		public Boolean IsTile1(Point coord)
		{
			// With Width 12, columns 0 to 11 form the first half, columns 16 to 27 the second, and
			// columns 12 to 15 neither.
			return coord.X < this.Width && coord.X >= 0;
		}
		public Boolean IsTile2(Point coord)
		{
			return coord.X < 2 * this.Width + 4 && coord.X >= this.Width + 4;
		}

		private void LoadMap(MapData map, Model floor, Model floor2, Model wall, Model wall2, Model table, Model table2)
		{
			Point p;

			for (var i = 0; i < map.Width; i++)
			{
				for (var j = 0; j < map.Height; j++)
				{

					p = new Point(i, j);
					AddTile(p);
					// Tile (3, 2) gets its floor at world (30, 0, -20). Its twin in the second
					// half sits at column 3 + Width + 4.
					Tiles[p].AddFloor(new Transform(new Vector3(i * 10, 0, -j * 10)), floor);

					p = new Point(i + map.Width + 4, j);
					AddTile(p);
					Tiles[p].AddFloor(new Transform(new Vector3((i + map.Width + 4) * 10, 0, -j * 10)), floor2);
				}
			}

			// Side walls for rows 1 onward. The outer side of each half is at column 0 or Width +
			// 4. The inner side is at the half's last column, placed one row back (row i - 1) and
			// turned by pi.
			for (var i = 1; i < map.Height; i++)
			{
				p = new Point(0, i);
				Tiles[p].AddWall(new Transform(new Vector3(0, 0, -i * 10))
				{ ScaleX = 1f, ScaleY = 1f, ScaleZ = 1f }, wall);

				p = new Point(map.Width + 4, i);
				Tiles[p].AddWall(new Transform(new Vector3((map.Width + 4) * 10, 0, -i * 10))
				{ ScaleX = 1f, ScaleY = 1f, ScaleZ = 1f }, wall2);

				p = new Point(map.Width  - 1, i - 1);
				Tiles[p].AddWall(new Transform(new Vector3((map.Width - 1) * 10, 0, (-i + 1) * 10))
				{ ScaleX = 1f, ScaleY = 1f, ScaleZ = 1f, Rotation = Quaternion.CreateFromYawPitchRoll(MathHelper.Pi, 0, 0) }, wall);

				p = new Point(2 * map.Width + 3, i - 1);
				Tiles[p].AddWall(new Transform(new Vector3((2 * map.Width + 3) * 10, 0, (-i + 1) * 10))
				{ ScaleX = 1f, ScaleY = 1f, ScaleZ = 1f, Rotation = Quaternion.CreateFromYawPitchRoll(MathHelper.Pi, 0, 0) }, wall2);
			}

			// Row 0 of the outer side gets its wall here, because the loop above starts at row 1.
			// The matching inner tile at row Height - 1 gets a corner instead.
			p = new Point(0, 0);
			Tiles[p].AddWall(new Transform(new Vector3(0, 0, 0)), wall);

			p = new Point(map.Width - 1, map.Height - 1);
			Tiles[p].AddCorner(new Transform(new Vector3((map.Width - 1) * 10, 0, (-map.Height + 1) * 10))
			{ ScaleX = 1f, ScaleY = 1f, ScaleZ = 1f, Rotation = Quaternion.CreateFromYawPitchRoll(MathHelper.Pi, 0, 0) }, wall);

            p = new Point(map.Width + 4, 0);
            Tiles[p].AddWall(new Transform(new Vector3((map.Width + 4) * 10, 0, 0))
            { ScaleX = 1f, ScaleY = 1f, ScaleZ = 1f }, wall2);

            p = new Point(2 * map.Width + 3, map.Height - 1);
            Tiles[p].AddCorner(new Transform(new Vector3((2 * map.Width + 3) * 10, 0, (-map.Height + 1) * 10))
            { ScaleX = 1f, ScaleY = 1f, ScaleZ = 1f, Rotation = Quaternion.CreateFromYawPitchRoll(MathHelper.Pi, 0, 0) }, wall2);

            // Back wall along the last row, turned by three quarter turns, from column 1 onward in
            // each half. Column 0 of that row gets a corner further down.
            for (var i = 1; i < map.Width; i++)
			{
				p = new Point(i, map.Height - 1);
				Tiles[p].AddWall(new Transform(new Vector3(i * 10, 0, (-map.Height + 1) * 10))
				{ ScaleX = 1f, ScaleY = 1f, ScaleZ = 1f, Rotation = Quaternion.CreateFromYawPitchRoll(3 * MathHelper.PiOver2, 0, 0) }, wall);

				p = new Point(i + map.Width + 4, map.Height - 1);

				Tiles[p].AddWall(new Transform(new Vector3((i + map.Width + 4) * 10, 0, (-map.Height + 1) * 10))
					{ ScaleX = 1f, ScaleY = 1f, ScaleZ = 1f, Rotation = Quaternion.CreateFromYawPitchRoll(3 * MathHelper.PiOver2, 0, 0) }, wall2);

			}

			// Front-row walls are scaled to a fifth of their height. Column 8 and its counterpart
			// at 2 * Width + 3 - 8 are left open; with Width 10 that is column 15.
			for (var i = 0; i < map.Width; i++)
			{
				if (i != 8)
				{
					p = new Point(i, 0);
					Tiles[p].AddWall(new Transform(new Vector3(i * 10, 0, 0))
					{ ScaleX = 1f, ScaleY = 0.2f, ScaleZ = 1f, Rotation = Quaternion.CreateFromYawPitchRoll(MathHelper.PiOver2, 0, 0) }, wall);

					p = new Point(2 * map.Width + 3 - i, 0);
					Tiles[p].AddWall(new Transform(new Vector3((2 * map.Width + 3 - i) * 10, 0, 0))
					{ ScaleX = 1f, ScaleY = 0.2f, ScaleZ = 1f, Rotation = Quaternion.CreateFromYawPitchRoll(MathHelper.PiOver2, 0, 0) }, wall2);
				}	
			}

			p = new Point(0, map.Height - 1);
			Tiles[p].AddCorner(new Transform(new Vector3(0, 0, (-map.Height + 1) * 10))
			{ ScaleX = 1f, ScaleY = 1f, ScaleZ = 1f, Rotation = Quaternion.CreateFromYawPitchRoll(3 * MathHelper.PiOver2, 0, 0) }, wall);
			p = new Point(0, 0);
			Tiles[p].AddCorner(new Transform(new Vector3(0, 0, 0))
			{ ScaleX = 1f, ScaleY = 1f, ScaleZ = 1f }, wall);

			// Front corners at the last column of the first half and at both ends of the second.
			p = new Point(map.Width - 1, 0);
			Tiles[p].AddCorner(new Transform(new Vector3((map.Width - 1) * 10, 0, 0))
			{ ScaleX = 1f, ScaleY = 1f, ScaleZ = 1f, Rotation = Quaternion.CreateFromYawPitchRoll(MathHelper.Pi, 0, 0) }, wall);
			p = new Point(map.Width + 4, 0);
			Tiles[p].AddCorner(new Transform(new Vector3((map.Width + 4) * 10, 0, 0))
			{ ScaleX = 1f, ScaleY = 1f, ScaleZ = 1f }, wall2);

            p = new Point(2 * map.Width + 3, 0);
		    Tiles[p].AddCorner(new Transform(new Vector3((2 * map.Width + 3) * 10, 0, 0))
		    { ScaleX = 1f, ScaleY = 1f, ScaleZ = 1f, Rotation = Quaternion.CreateFromYawPitchRoll(MathHelper.Pi, 0, 0) }, wall2);

            p = new Point(map.Width + 4, map.Height - 1);
			Tiles[p].AddCorner(new Transform(new Vector3((map.Width + 4) * 10, 0, (-map.Height + 1) * 10))
			{ ScaleX = 1f, ScaleY = 1f, ScaleZ = 1f, Rotation = Quaternion.CreateFromYawPitchRoll(3 * MathHelper.PiOver2, 0, 0) }, wall2);


			// Each table in the map data is placed in the first half and mirrored into the second
			// at column 2 * Width + 3 - x on the same row. With Width 12, a table at (2, 5) also
			// appears at (25, 5), world x 250. A table outside the first half's grid has no tile,
			// so the dictionary lookup throws.
			foreach (var t in map.Tables)
			{
				p = new Point(t.Item1,t.Item2);
				Tiles[p].AddStatic(new Transform(new Vector3(t.Item1 * 10, 0, -10 * t.Item2))
                {ScaleX = 0.1f,ScaleY = 0.1f,ScaleZ = 0.1f }, table, "Table" );

				p = new Point(2 * map.Width + 3 - t.Item1, t.Item2);
				Tiles[p].AddStatic(new Transform(new Vector3((2 * map.Width + 3) * 10 - t.Item1 * 10, 0, -10 * t.Item2))
				{ ScaleX = 0.1f, ScaleY = 0.1f, ScaleZ = 0.1f}, table2, "Table");
			}
		}

	
	}
}
