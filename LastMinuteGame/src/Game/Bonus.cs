/*
 * A pickup raised ten units above its transform. When a player enters its trigger, it plays the
 * pickup cue and starts its behaviour; if a behaviour of the same type is already active, it
 * instead extends that behaviour's cooldown by this bonus's Duration. Either way it then destroys
 * itself.
 */
using LastMinuteGame.Core;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using LastMinuteGame.Physics;
using LastMinuteGame.Game.Behaviour;

namespace LastMinuteGame.Game
{
	public class Bonus : Entity
	{
		AbstractBehaviour bonus;

		public Bonus(AbstractBehaviour bonus, Model model, Transform transform, LastMinuteGame game) : base(game, transform, model)
		{
			Transform.Position += Vector3.Up * 10;
			this.bonus = bonus;
			CreateTrigger(model.Meshes[0].Name);

		}

		public override void OnTriggerEnter(Entity caller)
		{
			base.OnTriggerEnter(caller);
			if (caller is Player player)
			{
				XACTSoundControler.SoundBank.PlayCue("Bonus_pickup");

				// Behaviours are keyed by their runtime type name.
				if (player.Behaviours.ContainsKey(bonus?.GetType().Name))
				{
					player.Behaviours[bonus?.GetType().Name].BehaviourCooldown?.SetTime(player.Behaviours[bonus?.GetType().Name].BehaviourCooldown.CooldownTime + bonus.Duration);
				}
				else
				{
					bonus?.StartEffect(player);
				}
				Destroy();
			}
		}
	}
}
