/*
 * Groups the game's loaded shader effects, including the outline wrapper, so they travel together
 * as one value.
 */
using Microsoft.Xna.Framework.Graphics;

namespace LastMinuteGame.Core.Effects
{
    public struct Effects
    {
        public Effect HDR { get; set; }
        public OutlineEffect OutlineEffect { get; set; }
        public Effect SkyboxEffect { get; set; }
        public Effect Mirror { get; set; }
    }
}
