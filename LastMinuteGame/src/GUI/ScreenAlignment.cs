using Microsoft.Xna.Framework;

namespace LastMinuteGame.GUI
{
    /// <summary>
    /// An enumeration of possible anchor points to use when attaching widgets.
    /// </summary>
    public enum ScreenAlignment
    {
        /// <summary>
        /// Aligns the widget to the left and top of the screen.
        /// </summary>
        LeftTop,
        /// <summary>
        /// Aligns the widget to the left and center of the screen.
        /// </summary>
        LeftCenter,
        /// <summary>
        /// Aligns the widget the left and bottom of the screen.
        /// </summary>
        LeftBottom,
        /// <summary>
        /// Aligns the widget to the center and top of the screen.
        /// </summary>
        CenterTop,
        /// <summary>
        /// Aligns the widget to the center of the screen.
        /// </summary>
        Center,
        /// <summary>
        /// Aligns the widget to the center and bottom of the screen
        /// </summary>
        CenterBottom,
        /// <summary>
        /// Aligns the widget to the right and top of the screen
        /// </summary>
        RightTop,
        /// <summary>
        /// Aligns the widget to the right and center of the screen
        /// </summary>
        RightCenter,
        /// <summary>
        /// Aligns the widget to the right and bottom of the screen.
        /// </summary>
        RightBottom
    }
}
