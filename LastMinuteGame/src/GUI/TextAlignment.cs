namespace LastMinuteGame.GUI
{
    /// <summary>
    /// An enumeration indicating the different ways to align text in
    /// a Label widget.
    /// </summary>
    public enum TextAlignment
    {
        /// <summary>
        /// Aligns text to the left.
        /// </summary>
        Left,
        /// <summary>
        /// Aligns text to the right.
        /// </summary>
        Right,
        /// <summary>
        /// Aligns text to the center.
        /// </summary>
        Center
    }
}
