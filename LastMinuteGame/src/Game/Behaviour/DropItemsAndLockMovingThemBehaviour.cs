/*
 * Trap behaviour that makes the player drop what they carry and locks moving items for its
 * duration, under this instance's ID.
 */
using System.Collections.Generic;

namespace LastMinuteGame.Game.Behaviour
{
    public class DropItemsAndLockMovingThemBehaviour : AbstractBehaviour
	{
		public DropItemsAndLockMovingThemBehaviour(LastMinuteGame game, float duration, bool isTrap) : base(game, duration, isTrap)
		{

		}

		public override object Clone()
		{
			// Keeps the current duration and the IsTrap flag.
			return new DropItemsAndLockMovingThemBehaviour(LastMinuteGame, BehaviourCooldown.CooldownTime, IsTrap);
		}

		public override void EndEffect(Player player)
        {
            player.MovingItemsLockedModifiers.Remove(ID);

			base.EndEffect(player);
        }

        public override void StartEffect(Player player)
        {
            // The lock is added before the forced drop and is removed again in EndEffect.
            player.MovingItemsLockedModifiers.Add(ID, true);
            player.ForceDropItems();

            base.StartEffect(player);
        }
    }
}
