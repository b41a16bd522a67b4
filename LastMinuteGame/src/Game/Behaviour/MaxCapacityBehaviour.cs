/*
 * Bonus behaviour that raises a player's item capacity by Modifier for its duration. The value is
 * registered under this instance's ID so it can be removed again.
 */
using LastMinuteGame.Core;
using System.Collections.Generic;

namespace LastMinuteGame.Game.Behaviour
{
    public class MaxCapacityBehaviour : AbstractBehaviour
    {
        /// <summary>
        /// Modyfikator pojemności
        /// </summary>
        public int Modifier { get; set; }

        public MaxCapacityBehaviour(LastMinuteGame game, float duration, int modifier) : base(game, duration, false)
        {
            Modifier = modifier;
        }

        public override object Clone()
		{
			// The clone copies the current CooldownTime, so a duration set with SetTime carries
			// over to every bonus cloned from this template.
			return new MaxCapacityBehaviour(LastMinuteGame, BehaviourCooldown.CooldownTime, Modifier);
		}

		public override void EndEffect(Player player)
        {
            player.ItemsCapacityModifiers.Remove(ID);

			base.EndEffect(player);
        }

        public override void StartEffect(Player player)
        {
            // Each instance has its own ID, so modifiers from different clones never share a key.
            player.ItemsCapacityModifiers.Add(ID, Modifier);

            base.StartEffect(player);
        }
	}
}
