/*
 * Applies a max-speed modifier to a player while the effect runs. It adds the modifier to the
 * player's MaxSpeedModifiers under this behaviour's ID and removes that same entry when the effect
 * ends.
 */
namespace LastMinuteGame.Game.Behaviour
{
	public class MaxSpeedBehaviour : AbstractBehaviour
	{
		public float Modifier { get; set; }

		/// <summary>
		/// Initialize an instance of <see cref="MaxSpeedBehaviour"/>.
		/// </summary>
		/// <param name="game">The game.</param>
		/// <param name="duration">The duration of the behaviour.</param>
		/// <param name="modifier">The modifier.</param>
		public MaxSpeedBehaviour(LastMinuteGame game, float duration, float modifier, bool isTrap = false)
			: base(game, duration, isTrap)
		{
			Modifier = modifier;
		}

		/// <inheritdoc/>
		public override object Clone()
		{
			// The copy receives BehaviourCooldown.CooldownTime as its duration, along with the
			// same modifier and trap flag.
			return new MaxSpeedBehaviour(LastMinuteGame, BehaviourCooldown.CooldownTime, Modifier, IsTrap);
		}

		/// <inheritdoc/>
		public override void EndEffect(Player player)
		{
			player.MaxSpeedModifiers.Remove(ID);

			base.EndEffect(player);
		}

		/// <inheritdoc/>
		public override void StartEffect(Player player)
		{
			player.MaxSpeedModifiers.Add(ID, Modifier);

			base.StartEffect(player);
		}
	}
}
