/*
 * Abstract base for anything a player can carry, such as Food.
 */
namespace LastMinuteGame.Game
{
    public abstract class ItemData
    {
        protected ItemData()
        {

        }
    }
}
