namespace LastMinuteGame.Game
{
    /// <summary>
    /// A delegate type for hooking the Use method.
    /// </summary>
    public delegate void UseAction(Player caller);
}
