/*
 * Bonus behaviour that gives the player one extra trap in a randomly chosen slot. Its duration is
 * fixed at 2.5 seconds, and there is no modifier to undo when it ends.
 */
using System;
using System.Linq;

namespace LastMinuteGame.Game.Behaviour
{
    public class AddAdditionalTrap : AbstractBehaviour
    {
        /// <summary>
        /// Generator liczb losowych
        /// </summary>
        private Random rnd;

        public AddAdditionalTrap(LastMinuteGame game) : base(game, 2.5f, false)
        {
            rnd = new Random();
        }

        public override object Clone()
        {
            return new AddAdditionalTrap(LastMinuteGame);
        }

        public override void EndEffect(Player player)
        {
            base.EndEffect(player);
        }

        public override void StartEffect(Player player)
        {
            // Any slot from 0 to Count - 1 is equally likely. The increment comes before the base
            // call, so it happens even when the base call does not register the behaviour.
            player.TrapsNumber[rnd.Next(player.TrapsNumber.Count)]++;
            base.StartEffect(player);
        }
	}
}
