namespace LastMinuteGame.Core
{
    /// <summary>
    /// A delegate type for hooking cooldown events.
    /// </summary>
    public delegate void CooldownEventHandler(object sender, CooldownEventArgs e);
}
