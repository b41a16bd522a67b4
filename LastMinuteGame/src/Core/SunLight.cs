/*
 * A Light with a direction, which stays zero until assigned.
 */
using Microsoft.Xna.Framework;

namespace LastMinuteGame.Core
{
    public class SunLight : Light
    {
        public Vector3 Direction { get; set; } = Vector3.Zero;
    }
}
