namespace LastMinuteGame.Game
{
    /// <summary>
    /// An enumeration which represents an internal state for a minigame. Used to aid in running the actual minigame.
    /// </summary>
    public enum MGState
    {
        /// <summary>
        /// The minigame has not yet started.
        /// </summary>
        BeforeStarted,
        /// <summary>
        /// The minigame is currently running.
        /// </summary>
        Running,
        /// <summary>
        /// The minigame is currently paused.
        /// </summary>
        Paused,
        /// <summary>
        /// The minigame has ended.
        /// </summary>
        Ended
    }
}
