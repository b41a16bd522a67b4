namespace LastMinuteGame.Game
{
    /// <summary>
    /// An interface representing usable items.
    /// </summary>
    interface IUsable
    {
        /// <summary>
        /// Uses the item.
        /// </summary>
        /// <param name="p">The player to apply the effect.</param>
        void Use(Player p);
    }
}
