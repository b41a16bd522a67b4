using Microsoft.Xna.Framework.Input;

namespace LastMinuteGame.Core
{
    /// <summary>
    /// An enum of possible controller types, and their values.
    /// </summary>
    public enum ControllerType
    {
        /// <summary>
        /// The XboxOne controller type.
        /// </summary>
        XboxOne,
        /// <summary>
        /// The Playstation 4 controller type.
        /// </summary>
        Ps4
    }
}
