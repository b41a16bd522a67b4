/*
 * A Light that also has a world position and a reach radius.
 */
using Microsoft.Xna.Framework;

namespace LastMinuteGame.Core
{
    public class PointLight : Light
    {
        public Vector3 Position { get; set; }
        public float Radius { get; set; }
    }
}
