/*
 * A world item a player can pick up. Use pushes its ItemData onto the player's item stack and
 * destroys the entity, provided the player has room and items are not locked. While it is
 * selected, a Food item's highlight colour is driven by an Illumination built from the food's
 * value.
 */
using LastMinuteGame.Core;
using LastMinuteGame.Physics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;

namespace LastMinuteGame.Game
{
    public class PickableItem: Entity, IUsable
    {
        public ItemData Item { get; private set; }
        private Illumination illumination;
        Cue pickUp;
        public override bool Selected
        {
            get
            {
                return base.Selected;
            }

            set
            {
                // A new Illumination is built on every selection change, so each highlight starts
                // its animation afresh.
                if (value != Selected)
                {
                    base.Selected = value;
                    PrepareToChangeIlluminationColor();
                }
            }
        }
        public PickableItem(LastMinuteGame game, Transform transform, Model model, ItemData item) : base(game, transform, model)
        {
            Item = item;
            CreateBoundingBox();
            pickUp = XACTSoundControler.SoundBank.GetCue("Pickup_food2");
        }

        public void Use(Player p)
        {

            // Pickup needs an unlocked player whose item stack is below capacity; otherwise
            // nothing happens.
            if (!p.MovingItemsLocked && p.Items != null && p.Items.Count < p.ItemsCapacity)
            {
                // The pickup cue is not restarted while it is still playing.
                if (!pickUp.IsPlaying)
                    pickUp.Play();
                p.Items.Push(Item);
                Destroy();
            }


        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            // Only Food builds an illumination, so other items keep their highlight colour.
            if (IsActive && Selected && illumination != null)
            {
                illumination.Update(gameTime);
                SelectedColor = illumination.Color;
            }
        }

        private void PrepareToChangeIlluminationColor()
        {
            if (Item is Food item)
            {
                bool isPositive = item.Value > 0;
                // After swinging for |Value| * 5 ms, positive food settles on the positive colour
                // and all other values on the negative one. A value of 120 swings for 600 ms and
                // -40 for 200 ms; 0 skips the swing and pulses from a random colour.
                int timeForChange = System.Math.Abs(item.Value) * 5;
                illumination = new Illumination(isPositive, timeForChange);
            }
        }
    }
}
