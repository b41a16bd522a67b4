/*
 * Invisible trigger volume that is shown and active only at night, shaped from the model's first
 * mesh. A player who enters it drops all the food they carry. Each item's value is added to that
 * player's points for the turn and taken from the rival's, and the item is removed from the
 * rival's table list.
 */
using LastMinuteGame.Core;
using LastMinuteGame.Physics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;

namespace LastMinuteGame.Game
{
    public class FoodDisposer : Entity
    {
        

        public FoodDisposer(Model model, Transform transform, LastMinuteGame game) : base(game, transform, model)
        {
            CreateTrigger(model.Meshes[0].Name);
            IsVisible = false;
        }

        public override void OnTriggerEnter(Entity caller)
        {
            // Callers are recorded even while the disposer is inactive.
            TriggerCallers.Add(caller);

            if (IsActive)
            {
                // Only players are processed, and only during the night.
                if (caller is Player player && LastMinuteGame.GameLogic.State == GameState.PlayingNight)
                {

                    var foodDisposed = player.DropAllFood();
                    // Each dropped item is treated as Food. A value of 50 gives the entering
                    // player +50 and the rival -50; a negative value moves points the other way.
                    foreach (Food food in foodDisposed)
                    {
                        XACTSoundControler.SoundBank.PlayCue("Food_Disposer");
                        player.PointsCollectedThisTurn += food.Value;
                        player.FoodStolenThisTurn += 1;
                        // Player Two's food came from player one's tables, and the other way
                        // round, so the rival's list and the rival's points are adjusted.
                        if (player.PlayerIndex == Microsoft.Xna.Framework.PlayerIndex.Two)
                        {
                            LastMinuteGame.GameLogic.StateGame.FoodOnTablesPl1.Remove(food);
                            LastMinuteGame.Players[0].PointsCollectedThisTurn -= food.Value;
                        }
                        else
                        {
                            LastMinuteGame.GameLogic.StateGame.FoodOnTablesPl2.Remove(food);
                            LastMinuteGame.Players[1].PointsCollectedThisTurn -= food.Value;
                        }
                    }
                }
            }
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            // Visibility and activity follow the game state on every frame, so the disposer
            // appears when night starts and vanishes by day.
            if (LastMinuteGame.GameLogic.State == GameState.PlayingNight)
            {
                IsVisible = true;
                IsActive = true;
            }
            else
            {
                IsVisible = false;
                IsActive = false;
            }
        }
    }
}
