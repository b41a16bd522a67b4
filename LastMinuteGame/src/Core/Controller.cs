/*
 * Holds one ControllerType shared by the whole program, not one per player.
 */
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;

namespace LastMinuteGame.Core
{
    public static class Controller
    {
        public static ControllerType ControllerType { get; set; }
    }
}
