/*
 * Darkens one side of the split screen while the effect runs, then restores it. StartEffect picks
 * a sun and a point-light list from the game state and the player's index, then zeroes them
 * through ChangeLightsIntensity, which first records every current intensity. EndEffect calls
 * ResetLights to write those recorded values back. The chosen lights and the saved values are kept
 * in fields, so EndEffect relies on StartEffect having run on the same instance.
 */
using LastMinuteGame.Core;

namespace LastMinuteGame.Game.Behaviour
{
	public class TurnOffLightsBehaviour : AbstractBehaviour
	{
		SunLight sun;
		float originalSunlightIntensity;
		System.Collections.Generic.List<PointLight> lights;
		System.Collections.Generic.Dictionary<PointLight, float> lightsOriginalIntensity;
		
		public TurnOffLightsBehaviour(LastMinuteGame game, float duration, bool isTrap)
			: base(game, duration, isTrap) { }

		/// <inheritdoc/>
		public override object Clone()
		{
			return new TurnOffLightsBehaviour(LastMinuteGame, BehaviourCooldown.CooldownTime, IsTrap);
		}

		/// <inheritdoc/>
		public override void EndEffect(Player player)
		{
			ResetLights();

			base.EndEffect(player);
		}

		/// <inheritdoc/>
		public override void StartEffect(Player player)
		{
			// By day, player One gets PointLights1 and Sun, and any other player gets the second
			// set; by night the two sets are swapped.
			if (LastMinuteGame.GameLogic.State == GameState.PlayingDay)
			{
				if(player.PlayerIndex == Microsoft.Xna.Framework.PlayerIndex.One)
				{
					lights = LastMinuteGame.Lights.PointLights1;
					sun = LastMinuteGame.Lights.Sun;
				}else
				{
					lights = LastMinuteGame.Lights.PointLights2;
					sun = LastMinuteGame.Lights.Sun2;
				}
			}else if(LastMinuteGame.GameLogic.State == GameState.PlayingNight)
			{
				if(player.PlayerIndex == Microsoft.Xna.Framework.PlayerIndex.One)
				{
					lights = LastMinuteGame.Lights.PointLights2;
					sun = LastMinuteGame.Lights.Sun2;
				}else
				{
					lights = LastMinuteGame.Lights.PointLights1;
					sun = LastMinuteGame.Lights.Sun;
				}
			}

			ChangeLightsIntensity(0); 
			
			base.StartEffect(player);
		}

		/// <summary>
		/// Each value is saved before it is overwritten, and the dictionary is rebuilt on every
		/// call.
		/// </summary>
		void ChangeLightsIntensity(float intensity = 0){
			originalSunlightIntensity = sun.Intensity;
			sun.Intensity = intensity;

			if (lights != null)
			{
				lightsOriginalIntensity = new System.Collections.Generic.Dictionary<PointLight, float>(); 
				foreach (PointLight light in lights)
				{
					lightsOriginalIntensity[light] = light.Intensity;
					light.Intensity = intensity;
				}
			}
		}

		/// <summary>
		/// Lights with no saved entry keep their current intensity.
		/// </summary>
		void ResetLights(){
			sun.Intensity = originalSunlightIntensity;
			if (lightsOriginalIntensity != null)
			{
				foreach (PointLight light in lights)
				{
                    if(lightsOriginalIntensity.TryGetValue(light, out float value))
                    {
						light.Intensity = value;
					}
				}
			}
		}
	}
}
