/*
 * Places copies of one model on random free map tiles, either anywhere or on the half that belongs
 * to one player. PlaceObjects is the entry point: it resets the placed counter and calls the
 * virtual PlaceObject until NumberOfPlacedObjects reaches NumberOfObjects, so every override must
 * increment that counter. Subclasses such as BonusSpawner override PlaceObject to spawn other
 * entities, and they share the two RandomSpawnableTile helpers.
 */
using LastMinuteGame.Core;
using LastMinuteGame.Physics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LastMinuteGame.Game
{
	public class Spawner
	{
		#region Fields

		/// <summary>
		/// Odwołanie do samej gry
		/// </summary>
		protected LastMinuteGame game;

		/// <summary>
		/// Generator liczb losowych
		/// </summary>
		protected Random rand;

		#endregion

		#region Properties

		/// <summary>
		/// Model do respienia na mapie
		/// </summary>
		public Model ObjectToPlace { get; set; }

		/// <summary>
		/// Ilość obiektów, która ma się pojawić
		/// </summary>
		public int NumberOfObjects { get; set; }

		/// <summary>
		/// Ilość już zrepionych obiektów
		/// </summary> 
		public int NumberOfPlacedObjects { get; protected set; }

		#endregion

		public Spawner(LastMinuteGame game, Model objectToPlace, int numberOfObjects = 1)
		{
			rand = new Random();

			this.game = game;

			ObjectToPlace = objectToPlace;
			NumberOfObjects = numberOfObjects;
		}

        /// <summary>
        /// Returns an empty list without placing anything when ObjectToPlace or game.Map is null.
        /// Example: with NumberOfObjects 3, PlaceObject runs three times and three tiles come back.
        /// </summary>
        public List<Tile> PlaceObjects(PlayerIndex? index = null)
        {
            List<Tile> result = new List<Tile>();

            NumberOfPlacedObjects = 0;
            while (NumberOfPlacedObjects < NumberOfObjects && ObjectToPlace != null && game.Map != null)
			{
                result.Add(PlaceObject(index));	
			}

            return result;
		}

		protected virtual Tile PlaceObject(PlayerIndex? index = null)
        {
            Tile tile = index.HasValue ? RandomSpawnableTile(index.Value) : RandomSpawnableTile();

			// The default placement spawns a plain Entity, scaled 2 on every axis, at the tile's
			// dynamic origin.
			tile.SpawnDynamic(new Entity(game, new Transform(tile.DynamicOrigin) { ScaleX = 2, ScaleY = 2, ScaleZ = 2 }, ObjectToPlace));
			NumberOfPlacedObjects++;
            return tile;
        }

        /// <summary>
        /// Wybiera losowy wolny tile z całej mapy
        /// </summary>
        /// <returns></returns>
        protected Tile RandomSpawnableTile()
        {
            // Map.Tiles is read as key/value pairs, and only tiles whose CanSpawnDynamic is true
            // are candidates.
            var list = game.Map.Tiles.Where(t => t.Value.CanSpawnDynamic).ToList();
            return list[rand.Next(list.Count)].Value;
        }

        /// <summary>
        /// Wybiera losowy wolny tile o wskazanym indeksie gracza
        /// </summary>
        /// <returns></returns>
        protected Tile RandomSpawnableTile(PlayerIndex player)
        {
            Tile[] tileArray;

            // Tiles1 and Tiles2 are the halves of players One and Two. Any other index returns
            // null.
            switch (player)
            {
                case PlayerIndex.One:
                    tileArray = game.Map.Tiles1.Where(t => t.CanSpawnDynamic).ToArray();
                    return tileArray[rand.Next(tileArray.Length)];

                case PlayerIndex.Two:
                    tileArray = game.Map.Tiles2.Where(t => t.CanSpawnDynamic).ToArray();
                    return tileArray[rand.Next(tileArray.Length)];

                default:
                    return null;
            }
        }
    }
}
