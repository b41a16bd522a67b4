/*
 * Base class holding the color and intensity shared by lights.
 */
using Microsoft.Xna.Framework;

namespace LastMinuteGame.Core
{
    public abstract class Light
    {
		public Color Color { get; set; }
		
		public float Intensity { get; set; }
    }
}
