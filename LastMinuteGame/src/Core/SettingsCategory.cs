namespace LastMinuteGame.Core
{
    /// <summary>
    /// An enumeration representing the categories of settings
    /// to save.
    /// </summary>
    public enum SettingsCategory
    {
        /// <summary>
        /// The core settings category.
        /// </summary>
        Core,
        /// <summary>
        /// The physics settings category.
        /// </summary>
        Physics,
        /// <summary>
        /// The game settings category.
        /// </summary>
        Game
    }
}
