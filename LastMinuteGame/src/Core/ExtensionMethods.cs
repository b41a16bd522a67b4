/*
 * Small helpers: a generic clamp, conversions between world positions and tiles on a 10-unit grid,
 * and removal of a random list element.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace LastMinuteGame.Core
{
	public static class ExtensionMethods
	{
		public static T Clamp<T>(this T val, T min, T max) where T : IComparable<T>
		{
			if (val.CompareTo(min) < 0) return min;
			else if (val.CompareTo(max) > 0) return max;
			else return val;
		}

		public static Point ToTile(this Vector3 val)
		{
			// Adding 5 rounds to the nearest tile, and world Z is negated to give tile Y; X 14, Z
			// -26 gives tile (1, 3).
			return new Point((int)(val.X + 5) / 10, (int)(-val.Z + 5) / 10);
		}

		public static Vector3 ToWorld(this Point val)
		{
			return new Vector3(val.X * 10, 0, - val.Y * 10);
		}

		public static T RandomPop<T>(this IList<T> ts)
		{
			// An empty list returns default(T) and is left unchanged.
			if (ts.Count <= 0) return default(T);

			Random rng = new Random();
			var index = rng.Next(ts.Count);
			var result = ts[index];
			ts.RemoveAt(index);
			return result;
		}
	}
}
