namespace LastMinuteGame.Game
{
    /// <summary>
    /// An enumeration representing the various states the game can be in. Mostly used to determine when to stop updating.
    /// </summary>
    public enum GameState
    {
        /// <summary>
        /// Indicates that the game is in its main menu.
        /// </summary>
        Menu,
        /// <summary>
        /// Indicates that the game is displaying its pre-game screen.
        /// </summary>
        PreGameScreen,
        /// <summary>
        /// Indicates that the game is in day time.
        /// </summary>
        PlayingDay,
        /// <summary>
        /// Indicates that the game is in night time.
        /// </summary>
        PlayingNight,
        /// <summary>
        /// Indicates that a round summary is being displayed.
        /// </summary>
        RoundSummary,
        /// <summary>
        /// Indicates that the game is over.
        /// </summary>
        GameOver,
        /// <summary>
        /// Indicates that the game is paused.
        /// </summary>
        Paused,
        /// <summary>
        /// Indicates that the game is displaying an intro screen.
        /// </summary>
        IntroScreen
    }
}
