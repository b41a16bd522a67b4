namespace LastMinuteGame.Game
{
    /// <summary>
    /// A delegate type for hooking player events.
    /// </summary>
    public delegate void PlayerEventHandler(object sender, Player p);
}
