/*
 * Bonus behaviour that makes a player immune to traps for its duration, adding a modifier under
 * its own ID and removing it when the effect ends.
 */
using System.Collections.Generic;

namespace LastMinuteGame.Game.Behaviour
{
    public class NoTrapTriggerBehaviour : AbstractBehaviour
    {
        public NoTrapTriggerBehaviour(LastMinuteGame game, float duration) : base(game, duration, false)
        {

        }

        public override object Clone()
		{
			// Copies the current CooldownTime, so a duration set on the template carries over.
			return new NoTrapTriggerBehaviour(LastMinuteGame, BehaviourCooldown.CooldownTime);
		}

		public override void EndEffect(Player player)
        {
            player.ImmuneToTrapsModifiers.Remove(ID);

			base.EndEffect(player);
        }

        public override void StartEffect(Player player)
        {
            player.ImmuneToTrapsModifiers.Add(ID, true);

			base.StartEffect(player);
        }
    }
}
