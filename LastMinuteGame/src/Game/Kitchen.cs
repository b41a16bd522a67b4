/*
 * Cooking station usable by day by a player who stands in its trigger and has room for another
 * item. StartCooking creates a cooking ButtonsMinigame and listens for its end. A nonzero final
 * score becomes a Food worth that score. The food is added to the cooking player's table list and
 * item stack, counted in the turn's points, and announced once through CookingEnded. The cook
 * leaving the trigger ends a running minigame without producing food.
 */
using LastMinuteGame.Core;
using LastMinuteGame.Physics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;

namespace LastMinuteGame.Game
{
    public class Kitchen : Entity, IUsable
    {
        ButtonsMinigame cooker;
        /// <summary>
        /// The setter moves the GameEnded subscription from the old minigame to the new one, so
        /// only the current minigame can produce food.
        /// </summary>
        public ButtonsMinigame Cooker
        {
            get
            {
                return cooker;
            }
            set
            {
                if (cooker != value)
                {
                    if (cooker != null)
                    {
                        cooker.GameEnded -= OnCookingEnded;
                    }
                    cooker = value;
                    if (cooker != null)
                    {
                        cooker.GameEnded += OnCookingEnded;
                    }
                }
            }
        }
        public event EventHandler<KitchenEventArgs> CookingEnded;

        public Kitchen(LastMinuteGame game, Transform transform, Model model, Model triggerModel) : base(game, transform, model)
        {
            // The trigger is created while the transform is shifted 10 along Z, and the shift is
            // then undone for the model.
            Transform.Position += new Vector3(0, 0, 10);
            CreateTriggerFromModel(triggerModel, "trigger");
            Transform.Position -= new Vector3(0, 0, 10);
        }

        public override void OnTriggerExit(Entity caller)
        {
            base.OnTriggerExit(caller);

            if (IsActive)
            {
                if (caller is Player player && Cooker != null && Cooker.Player == player)
                {
                    // Unsubscribing before EndMinigame means walking away produces no food, since
                    // EndMinigame raises GameEnded.
                    Cooker.GameEnded -= this.OnCookingEnded;
                    Cooker.EndMinigame();
                    player.CurrentState = Player.State.Idle;
                }
            }
        }

        public void StartCooking(Player player)
        {
            
            // Uses the default prompt and exit buttons and shows the score as "Value: ". Time per
            // prompt starts at 5000 ms and drops 300 ms per level down to 300 ms, and the stove
            // sound is enabled.
            Cooker = new ButtonsMinigame(LastMinuteGame, player, null, null, "Value: ", null, null, 300, 5000, 300, true);
            player.CurrentState = Player.State.Cooking;
            cooker.Start();
        }

        protected virtual void OnCookingEnded(KitchenEventArgs args)
        {
            CookingEnded?.Invoke(this, args);
            // All handlers are dropped after one call, so subscribers hear about at most one
            // cooked food and must subscribe again.
            CookingEnded = null;
        }

        public void OnCookingEnded(object sender, Player player)
        {

            if (sender is ButtonsMinigame mg)
            {
                int score = mg.Score;
                // A score of 0 yields no food; a negative score yields food with a negative value.
                if (score != 0)
                {
                    Food food = new Food(score);
                    player.CurrentState = Player.State.Idle;
                    XACTSoundControler.SoundBank.PlayCue("Minigame_succes");
                    if (mg.Player.PlayerIndex == PlayerIndex.One)
                    {
                        LastMinuteGame.GameLogic.StateGame.FoodOnTablesPl1.Add(food);
                    }
                    else
                    {
                        LastMinuteGame.GameLogic.StateGame.FoodOnTablesPl2.Add(food);
                    }
                    mg.Player.Items.Push(food);
                    OnCookingEnded(new KitchenEventArgs(food));
                    // Points are added after CookingEnded is raised.
                    player.PointsCollectedThisTurn += food.Value;
                    player.FoodCookedThisTurn++;
                }
            }
        }

        public void Use(Player p)
        {
            // Cooking needs daytime, free item capacity, the player inside the trigger and no
            // other cooking running at this oven.
            if (LastMinuteGame.GameLogic.State == GameState.PlayingDay
                && p.Items != null
                && p.Items.Count < p.ItemsCapacity
                && TriggerCallers.Contains(p)
                && (Cooker == null || Cooker.State == MGState.Ended))
            {
                StartCooking(p);
            }
        }
    }

    /// <summary>
    /// Carries the food produced by a finished cooking round.
    /// </summary>
    public class KitchenEventArgs : EventArgs
    {
        public Food Food { get; protected set; }

        public KitchenEventArgs(Food food)
        {
            Food = food;
        }
    }
}
