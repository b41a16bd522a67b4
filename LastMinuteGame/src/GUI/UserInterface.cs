/*
 * Builds and draws one player's heads-up display from that player's state. Update copies the state
 * into Icon objects. It picks the selected trap and its two neighbours, wrapping around the list,
 * eases the points-this-turn counter toward its target, and chooses the icon of the newest
 * behaviour. Draw then renders those icons in a single sprite batch, only in the two playing
 * states, at positions worked out once in the constructor from screen fractions and the corner
 * anchors passed in. Update must run before the first Draw in PlayingDay, because the three trap
 * slots are assigned only there.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using System.Collections.Generic;

using LastMinuteGame.Game;
using LastMinuteGame.GUI;


namespace LastMinuteGame.GUI
{
	public class UserInterface
	{
		public LastMinuteGame Game;

		public Dictionary<string, Vector2> IconPosition;

		public Dictionary<string, Texture2D> IconTextures;

		public Dictionary<ScreenAlignment, Vector2> InterfacePosition;

		public Player Player;

		/// <summary>
		/// Read once, when the class is first used, from the adapter's current display mode, so the
		/// fractional offsets below follow the monitor resolution and not the window size.
		/// </summary>
		static int screenHeight = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Height;

		static int screenWidth = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Width;

		public UserInterface(LastMinuteGame game, Player player, Dictionary<string, Texture2D> iconTextures,
			Dictionary<ScreenAlignment, Vector2> interfacePosition, SpriteFont quantityFont)
		{
			Game = game;

			IconTextures = iconTextures;

			QuantityFont = quantityFont;

			FoodCarriedIcon = new Icon(IconTextures["foodIcon"], null);

			PointsIcon = new Icon(IconTextures["pointsIcon"], IconTextures["pointsIcon"]);

			PointsCollectedThisTurnIcon = new Icon(IconTextures["foodCollectedThisTurnIcon"], null);

			// Order matters: the player's CurrentTrap and TrapsNumber indices select from this
			// list, so index 0 uses the stun textures, 1 slow, 2 drop items and 3 lights off.
			TrapIcons = new List<Icon> {new Icon(iconTextures["stunTrapIconActive"], iconTextures["stunTrapIconInactive"]),
				new Icon(iconTextures["slowTrapIconActive"], iconTextures["slowTrapIconInactive"]),
				new Icon(iconTextures["dropitemsTrapIconActive"], iconTextures["dropitemsTrapIconInactive"]),
				new Icon(iconTextures["lightoffTrapIconActive"], iconTextures["lightoffTrapIconInactive"])};

			// Keys are behaviour type names as they appear in a player's Behaviours dictionary.
			// UpdateBonusIconsVisibility looks the newest name up here, and a name missing from
			// this table shows no icon.
			BehaviourIcons = new Dictionary<string, Icon> {{"MaxSpeedBehaviour", new Icon(iconTextures["speedBonusIconActive"], iconTextures["speedBonusIconActive"])},
				{"MaxCapacityBehaviour", new Icon(iconTextures["maxCapacityBonusIconActive"], iconTextures["maxCapacityBonusIconActive"])},
				{"NoTrapTriggerBehaviour", new Icon(iconTextures["noTrapsBonusIconActive"], iconTextures["noTrapsBonusIconActive"])},
				{"AddAdditionalTrap", new Icon(iconTextures["additionalTrapBonusIconActive"], iconTextures["additionalTrapBonusIconActive"])},
				{"SlowTrapTriggerBehaviour", new Icon(iconTextures["slowTrapIconActive"], iconTextures["slowTrapIconActive"])},
				{"StunBehaviour", new Icon(iconTextures["stunTrapIconActive"], iconTextures["stunTrapIconActive"])},
				{"DropItemsAndLockMovingThemBehaviour", new Icon(iconTextures["dropitemsTrapIconActive"], iconTextures["dropitemsTrapIconActive"])},
				{"TurnOffLightsBehaviour", new Icon(iconTextures["lightoffTrapIconActive"], iconTextures["lightoffTrapIconActive"])}};

			Player = player;

			InterfacePosition = interfacePosition;

			// Offsets are screen fractions added to each alignment's anchor. On a 1920x1080
			// display the three trap slots sit at LeftBottom plus (96, -108), (192, -108) and
			// (288, -108). The points counters use fixed pixel offsets, mirrored between the two
			// top corners.
			IconPosition = new Dictionary<string, Vector2>
			{
				{"leftTrap", InterfacePosition[ScreenAlignment.LeftBottom]+new Vector2(screenWidth*0.05f,screenHeight*(-0.1f))},
				{"currentTrap", InterfacePosition[ScreenAlignment.LeftBottom]+new Vector2(screenWidth*0.1f,screenHeight*(-0.1f))},
				{"rightTrap", InterfacePosition[ScreenAlignment.LeftBottom]+new Vector2(screenWidth*0.15f,screenHeight*(-0.1f))},
				{"foodCarried", InterfacePosition[ScreenAlignment.RightBottom]+new Vector2(screenWidth*(-0.075f), screenHeight*(-0.1f))},
				{"pointsCollectedThisTurnRight", InterfacePosition[ScreenAlignment.RightTop]+new Vector2(-200f,100f)},
				{"pointsRight", InterfacePosition[ScreenAlignment.RightTop]+new Vector2(-100f,100f)},
				{"pointsCollectedThisTurnLeft", InterfacePosition[ScreenAlignment.LeftTop]+new Vector2(200f,100f)},
				{"pointsLeft", InterfacePosition[ScreenAlignment.LeftTop]+new Vector2(100f,100f)},
				{"bonus", InterfacePosition[ScreenAlignment.RightBottom]+new Vector2(screenWidth*(-0.05f), screenHeight*(-0.1f))}
			};
		}

		public Dictionary<string, Icon> BehaviourIcons { get; set; }

		public Icon CurrentBonusIcon { get; set; }

		public Icon CurrentTrapIcon { get; set; }

		public Icon FoodCarriedIcon { get; set; }

		public Icon PointsCollectedThisTurnIcon { get; set; }

		public Icon LeftTrapIcon { get; set; }

		public Icon PointsIcon { get; set; }

		public SpriteFont QuantityFont { get; set; }

		public Icon RightTrapIcon { get; set; }

		public List<Icon> TrapIcons { get; set; }

		/// <summary>
		/// The bonus icon is shifted a further tenth of the screen width left of its slot, which is
		/// 192 px on a 1920-wide display. It is skipped while CurrentBonusIcon is null.
		/// </summary>
		public void Draw(SpriteBatch spriteBatch)
		{
			spriteBatch.Begin();

			// States not listed fall to the default case and throw. The non-playing states draw
			// nothing but still open and close the batch.
			switch (Game.GameLogic.State)
			{
				case GameState.PlayingDay:
					// The side slots are drawn at 0.375 scale, against 0.5 for the selected trap.
					LeftTrapIcon.Draw(spriteBatch, IconPosition["leftTrap"], 0.375f, QuantityFont);
					CurrentTrapIcon.Draw(spriteBatch, IconPosition["currentTrap"], 0.5f, QuantityFont);
					RightTrapIcon.Draw(spriteBatch, IconPosition["rightTrap"], 0.375f, QuantityFont);

					FoodCarriedIcon.Draw(spriteBatch, IconPosition["foodCarried"], 0.5f, QuantityFont);

					// Points
					if (Player.PlayerIndex == PlayerIndex.Two)
					{
						// Player two's counters go in the top-right corner, and every other
						// player's go in the top-left.
						PointsCollectedThisTurnIcon.Draw(spriteBatch, IconPosition["pointsCollectedThisTurnRight"], 0.5f, QuantityFont);
						PointsIcon.Draw(spriteBatch, IconPosition["pointsRight"], 0.5f, QuantityFont);
					}
					else
					{
						PointsCollectedThisTurnIcon.Draw(spriteBatch, IconPosition["pointsCollectedThisTurnLeft"], 0.5f, QuantityFont);
						PointsIcon.Draw(spriteBatch, IconPosition["pointsLeft"], 0.5f, QuantityFont);
					}

					// Bonus
					CurrentBonusIcon?.Draw(spriteBatch, IconPosition["bonus"] + new Vector2(-0.2f * screenWidth / 2, 0), 0.5f);

					break;

				// At night the trap selector is dropped; food, points and bonus are drawn as in
				// the day.
				case GameState.PlayingNight:

					FoodCarriedIcon.Draw(spriteBatch, IconPosition["foodCarried"], 0.5f, QuantityFont);

					// Points
					if (Player.PlayerIndex == PlayerIndex.Two)
					{
						PointsCollectedThisTurnIcon.Draw(spriteBatch, IconPosition["pointsCollectedThisTurnRight"], 0.5f, QuantityFont);
						PointsIcon.Draw(spriteBatch, IconPosition["pointsRight"], 0.5f, QuantityFont);
					}
					else
					{
						PointsCollectedThisTurnIcon.Draw(spriteBatch, IconPosition["pointsCollectedThisTurnLeft"], 0.5f, QuantityFont);
						PointsIcon.Draw(spriteBatch, IconPosition["pointsLeft"], 0.5f, QuantityFont);
					}

					// Bonus
					CurrentBonusIcon?.Draw(spriteBatch, IconPosition["bonus"] + new Vector2(-0.2f * screenWidth / 2, 0), 0.5f);

					break;

				default:
					throw new NotImplementedException();

				case GameState.IntroScreen:
				case GameState.Menu:
				case GameState.PreGameScreen:
				case GameState.RoundSummary:
				case GameState.GameOver:
				case GameState.Paused:
					break;

			}

			spriteBatch.End();
		}

		/// <summary>
		/// Shows the icon for the last key in the player's Behaviours as enumerated. With no
		/// behaviours, or with a name absent from BehaviourIcons, CurrentBonusIcon becomes null and
		/// Draw skips it.
		/// </summary>
		private void UpdateBonusIconsVisibility()
		{
			Icon currentBonusIcon = null;
			var playerIndex = (int) Player.PlayerIndex;

			var bonusName = Game.Players[playerIndex].Behaviours.Keys.LastOrDefault();

			// A MaxSpeedBehaviour flagged as a trap is shown with the slow trap icon instead of
			// the speed bonus icon.
			if (bonusName== "MaxSpeedBehaviour" && Player.Behaviours[bonusName].IsTrap)
			{
				bonusName = "SlowTrapTriggerBehaviour";
			}

			if (!string.IsNullOrEmpty(bonusName))
				BehaviourIcons.TryGetValue(bonusName, out currentBonusIcon);

			CurrentBonusIcon = currentBonusIcon;
		}

		public void Update()
		{
			UpdateTrapIconsAssignment();
			UpdateQuantities();
			UpdateBonusIconsVisibility();
		}

		private void UpdateQuantities()
		{
			// Food carried and total points are copied straight across; only the this-turn counter
			// animates.
			FoodCarriedIcon.Quantity = Player.Items.Count;

			// Each call moves the shown value by a twentieth of the remaining gap plus one,
			// truncated toward zero, so it never overshoots. From 0 toward 100 it shows 6, then 11
			// (4.7 truncates to 4, plus 1). The step is never larger than the gap, so at most one
			// of the two branches changes the value per call.
			if (PointsCollectedThisTurnIcon.Quantity < Player.PointsCollectedThisTurn)
			{
				PointsCollectedThisTurnIcon.Quantity += (int)(0.05 * (Player.PointsCollectedThisTurn - PointsCollectedThisTurnIcon.Quantity)) + 1;
			}
			// Counting down mirrors this: from 100 toward 0 the gap is -100, giving -5 and then
			// -1, so the next value is 94.
			if (PointsCollectedThisTurnIcon.Quantity > Player.PointsCollectedThisTurn)
			{
				PointsCollectedThisTurnIcon.Quantity += (int)(0.05 * (Player.PointsCollectedThisTurn - PointsCollectedThisTurnIcon.Quantity)) - 1;
			}


			PointsIcon.Quantity = Player.Points;
		}

		/// <summary>
		/// Fills the selector as a ring over TrapIcons. With four traps and CurrentTrap 0, the left
		/// slot is trap 3 and the right slot is trap 1. With CurrentTrap 3, the right slot wraps to
		/// trap 0. CurrentTrap must lie between 0 and TrapIcons.Count - 1, and TrapsNumber needs an
		/// entry for every trap icon.
		/// </summary>
		private void UpdateTrapIconsAssignment()
		{
			CurrentTrapIcon = TrapIcons[Player.CurrentTrap];
			// Each slot's quantity is the player's count for that trap index.
			CurrentTrapIcon.Quantity = Player.TrapsNumber[Player.CurrentTrap];

			if(Player.CurrentTrap == 0)
			{
				LeftTrapIcon = TrapIcons[TrapIcons.Count-1];
				LeftTrapIcon.Quantity = Player.TrapsNumber[TrapIcons.Count-1];
			}
			else
			{
				LeftTrapIcon = TrapIcons[Player.CurrentTrap - 1];
				LeftTrapIcon.Quantity = Player.TrapsNumber[Player.CurrentTrap-1];
			}

			if (Player.CurrentTrap == TrapIcons.Count-1)
			{
				RightTrapIcon = TrapIcons[0];
				RightTrapIcon.Quantity = Player.TrapsNumber[0];
			}
			else
			{
				RightTrapIcon = TrapIcons[Player.CurrentTrap + 1];
				RightTrapIcon.Quantity = Player.TrapsNumber[Player.CurrentTrap + 1];
			}
		}
	}
}
