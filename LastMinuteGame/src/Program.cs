/*
 * Starts the game: creates LastMinuteGame and runs its loop until the window closes.
 */
namespace LastMinuteGame
{
    public static class Program
    {
        static void Main()
        {
            using (var game = new LastMinuteGame())
                game.Run();
        }
    }
}
