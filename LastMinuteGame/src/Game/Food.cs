/*
 * Item data carrying an integer worth, zero unless given at construction.
 */
namespace LastMinuteGame.Game
{
    public class Food : ItemData
    {
        public int Value { get; set; }

        public Food(int value = 0)
        {
            this.Value = value;
        }
    }
}
