/*
 * Stuns a player while the effect runs: StartEffect adds a movement lock under this behaviour's ID
 * and sets the state to Stunned, and EndEffect removes that lock and sets the state to Idle.
 */
namespace LastMinuteGame.Game.Behaviour
{
	public class StunBehaviour : AbstractBehaviour
	{
		/// <summary>
		/// Initialize an instance of <see cref="StunBehaviour"/>.
		/// </summary>
		/// <param name="game">The game.</param>
		/// <param name="duration">The duration of the behaviour.</param>
		public StunBehaviour(LastMinuteGame game, float duration, bool isTrap)
			: base(game, duration, isTrap) { }

		/// <inheritdoc/>
		public override object Clone()
		{
			return new StunBehaviour(LastMinuteGame, BehaviourCooldown.CooldownTime, IsTrap);
		}

		/// <inheritdoc/>
		public override void EndEffect(Player player)
		{
			player.MovementLockedModifiers.Remove(ID);
			// Idle is set whatever state the player had before the stun.
			player.CurrentState = Player.State.Idle;

			base.EndEffect(player);
		}
		
		/// <inheritdoc/>
		public override void StartEffect(Player player)
		{
			player.MovementLockedModifiers.Add(ID, true);
			player.CurrentState = Player.State.Stunned;

			base.StartEffect(player);
		}
	}
}
