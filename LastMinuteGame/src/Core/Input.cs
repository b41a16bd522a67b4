/*
 * Maps named actions and axes for each player to keyboard keys, gamepad buttons and gamepad analog
 * inputs, and reads them every frame. Bindings are stored in inputList under keys made of the
 * action name plus a suffix (KB+, KB-, KB, Btn or Axis). The constructor fills the list through
 * Load, which falls back to built-in defaults and writes them out when reading fails. Update must
 * run once per frame before the Get methods, because it moves the current keyboard and gamepad
 * states into the previous ones that GetButtonPressedOnce compares against. The Set methods change
 * bindings in memory, and Save writes them in the format Load reads.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace LastMinuteGame.Core
{
	public class Input
	{
		KeyboardState keyboardState;
		KeyboardState previousKeyboardState;

		/// <summary>
		/// Seeded with default states for all four players, so lookups for them find a value
		/// before the first Update, and Update can move a pad connected in any slot.
		/// </summary>
		Dictionary<PlayerIndex, GamePadState> gamePadStates = new Dictionary<PlayerIndex, GamePadState>{
			{ PlayerIndex.One, GamePadState.Default },
			{ PlayerIndex.Two, GamePadState.Default },
			{ PlayerIndex.Three, GamePadState.Default },
			{ PlayerIndex.Four, GamePadState.Default },
		};
		/// <summary>
		/// Filled by Update with each connected pad's state from the frame before.
		/// </summary>
		Dictionary<PlayerIndex, GamePadState> previousGamePadStates = new Dictionary<PlayerIndex, GamePadState>();

		/// <summary>
		/// For each player, a binding key such as "VerticalKB+" or "UseBtn" maps to a boxed Keys,
		/// Buttons or GamePadAnalog value.
		/// </summary>
		Dictionary<PlayerIndex, Dictionary<string, object>> inputList = new Dictionary<PlayerIndex, Dictionary<string, object>>();
		static readonly string filename = "Input.ini";

		/// <summary>
		/// Load parses these members by name, so renaming a member makes saved bindings that use
		/// the old name be skipped.
		/// </summary>
		public enum GamePadAnalog
		{
			LeftStickHorizontal = 0x00,
			LeftStickHorizontalInverted = 0x01,
			LeftStickVertical = 0x02,
			LeftStickVerticalInverted = 0x03,

			RightStickHorizontal = 0x08,
			RightStickHorizontalInverted = 0x09,
			RightStickVertical = 0x0A,
			RightStickVerticalInverted = 0x0B,

			LeftTrigger = 0x04,
			LeftTriggerInverted = 0x05,
			RightTrigger = 0x0C,
			RightTriggerInverted = 0x0D,
		}

		/// <summary>
		/// After construction, players One and Two have default sections if the settings file was
		/// missing or unreadable; otherwise only the players whose headers appear in the file have
		/// sections.
		/// </summary>
		public Input()
		{
			Load();
		}

		/// <summary>
		/// Gets the input list.
		/// </summary>
		/// <returns>Returns the input list.</returns>
		public Dictionary<PlayerIndex, Dictionary<string, object>> GetList()
		{
			// Returns the live dictionary, so edits made through it change lookups and what Save
			// writes.
			return inputList;
		}

		/// <summary>
		/// Sets the axis this instance of input.
		/// </summary>
		/// <param name="name">The name of the axis.</param>
		/// <param name="positive">Positive keyboard value associated with axis.</param>
		/// <param name="negative">Negative keyboard value associated with axis.</param>
		public void SetAxis(PlayerIndex playerIndex, string name, Keys positive, Keys negative)
		{
			// The player must already have a section in inputList, or the outer lookup throws;
			// this applies to every Set method.
			inputList[playerIndex][name + "KB+"] = positive;
			inputList[playerIndex][name + "KB-"] = negative;
		}

		/// <summary>
		/// Sets the axis this instance of input.
		/// </summary>
		/// <param name="name">The name of the axis.</param>
		/// <param name="analog">Gamepad analog value associated with axis.</param>
		public void SetAxis(PlayerIndex playerIndex, string name, GamePadAnalog analog)
		{
			inputList[playerIndex][name + "Axis"] = analog;
		}

		/// <summary>
		/// Sets the button this instance of input.
		/// </summary>
		/// <param name="name">The name of the button.</param>
		/// <param name="button">Keyboard value associated with button.</param>
		public void SetButton(PlayerIndex playerIndex, string name, Keys button)
		{
			inputList[playerIndex][name + "KB"] = button;
		}

		/// <summary>
		/// Sets the button this instance of input.
		/// </summary>
		/// <param name="name">The name of the button.</param>
		/// <param name="button">Xbox value associated with button.</param>
		public void SetButton(PlayerIndex playerIndex, string name, Buttons button)
		{
			inputList[playerIndex][name + "Btn"] = button;
		}

		/// <summary>
		/// Gets the current value of an axis.
		/// </summary>
		/// <param name="name">The name of the axis.</param>
		/// <returns>Returns a value between -1 and +1 based on which direction the axis is moving, otherwise 0.0.</returns>
		public float GetAxis(PlayerIndex playerIndex, string name)
		{
			GamePadCapabilities caps = GamePad.GetCapabilities(playerIndex);

			float toReturn = 0.0f;
			bool inverted = false;
			string invertTestName = null;

			// A name containing "Inverted" reads the base axis with its keys swapped. For example,
			// "VerticalInverted" uses VerticalKB- as positive and VerticalKB+ as negative, and the
			// analog contribution is negated.
			if (name.Contains("Inverted"))
			{
				invertTestName = name.Remove(name.IndexOf("Inverted"), "Inverted".Length);
				inverted = true;
			}

			inputList[playerIndex].TryGetValue(inverted ? invertTestName + "KB-" : name + "KB+", out var pos);
			inputList[playerIndex].TryGetValue(inverted ? invertTestName + "KB+" : name + "KB-", out var neg);

			// Holding the positive and negative keys together cancels to 0.
			if (pos != null)
				if (keyboardState.IsKeyDown((Keys)pos)) //positive key is pressed.
					toReturn += 1.0f;

			if (neg != null)
				if (keyboardState.IsKeyDown((Keys)neg)) //negative key is pressed.
					toReturn -= 1.0f;

			// Analog input is added on top of the keys, so a key and a stick pushed the same way
			// can exceed 1 until the final clamp.
			if (caps.IsConnected)
			{
				GamePadState state = gamePadStates[playerIndex];
				inputList[playerIndex].TryGetValue((inverted ? invertTestName : name) + "Axis", out var analog);

				if (analog != null)
					switch ((GamePadAnalog)analog)
					{
					case (GamePadAnalog.LeftStickHorizontal): // left stick x
						if (caps.HasLeftXThumbStick)
							if (inverted) toReturn -= state.ThumbSticks.Left.X; else toReturn += state.ThumbSticks.Left.X;
						break;
					case (GamePadAnalog.LeftStickHorizontalInverted): // left stick x inverted
						if (caps.HasLeftXThumbStick)
							if (inverted) toReturn += state.ThumbSticks.Left.X; else toReturn -= state.ThumbSticks.Left.X;
						break;
					case (GamePadAnalog.LeftStickVertical): // left stick y
						if (caps.HasLeftYThumbStick)
							if (inverted) toReturn -= state.ThumbSticks.Left.Y; else toReturn += state.ThumbSticks.Left.Y;
						break;
					case (GamePadAnalog.LeftStickVerticalInverted): // left stick y inverted
						if (caps.HasLeftYThumbStick)
							if (inverted) toReturn += state.ThumbSticks.Left.Y; else toReturn -= state.ThumbSticks.Left.Y;
						break;
					case (GamePadAnalog.RightStickHorizontal): // right stick x
						if (caps.HasRightXThumbStick)
							if (inverted) toReturn -= state.ThumbSticks.Right.X; else toReturn += state.ThumbSticks.Right.X;
						break;
					case (GamePadAnalog.RightStickHorizontalInverted): // right stick x inverted
						if (caps.HasRightXThumbStick)
							if (inverted) toReturn += state.ThumbSticks.Right.X; else toReturn -= state.ThumbSticks.Right.X;
						break;
					case (GamePadAnalog.RightStickVertical): // right stick y
						if (caps.HasRightYThumbStick)
							if (inverted) toReturn -= state.ThumbSticks.Right.Y; else toReturn += state.ThumbSticks.Right.Y;
						break;
					case (GamePadAnalog.RightStickVerticalInverted): // right stick y inveterd
						if (caps.HasRightYThumbStick)
							if (inverted) toReturn += state.ThumbSticks.Right.Y; else toReturn -= state.ThumbSticks.Right.Y;
						break;
					// Trigger values run from 0 to 1, so a trigger binding moves the axis in one
					// direction only.
					case (GamePadAnalog.LeftTrigger): // left trigger
						if (caps.HasLeftTrigger)
							if (inverted) toReturn -= state.Triggers.Left; else toReturn += state.Triggers.Left;
						break;
					case (GamePadAnalog.LeftTriggerInverted): // left trigger inverted
						if (caps.HasLeftTrigger)
							if (inverted) toReturn += state.Triggers.Left; else toReturn -= state.Triggers.Left;
						break;
					case (GamePadAnalog.RightTrigger):
						if (caps.HasRightTrigger) // right trigger
							if (inverted) toReturn -= state.Triggers.Right; else toReturn += state.Triggers.Right;
						break;
					case (GamePadAnalog.RightTriggerInverted): // right trigger inverted
						if (caps.HasRightTrigger)
							if (inverted) toReturn += state.Triggers.Right; else toReturn -= state.Triggers.Right;
						break;
					}
			}

			// With W held and stick Y at 0.6, the sum is 1.6 and is returned as 1.
			return toReturn.Clamp(-1f, 1f);
		}

		/// <summary>
		/// True when either the bound key or the bound pad button is down. The pad is read only
		/// when it is connected and reports the GamePad type; an action with neither binding
		/// returns false.
		/// </summary>
		public bool GetButton(PlayerIndex playerIndex, string name)
		{
			bool toReturn = false;

			inputList[playerIndex].TryGetValue(name + "KB", out var kb);
			if (kb != null)
				if (keyboardState.IsKeyDown((Keys)kb))
					toReturn = true;

			inputList[playerIndex].TryGetValue(name + "Btn", out var btn);

			if (btn != null)
			{
				GamePadCapabilities caps = GamePad.GetCapabilities(playerIndex);
				if (caps.IsConnected)
					if (caps.GamePadType == GamePadType.GamePad)
						if (gamePadStates[playerIndex].IsButtonDown((Buttons)btn))
							toReturn = true;
			}

			return toReturn;
		}

		/// <summary>
		/// True only on the frame a binding goes from up to down, judged against the states Update
		/// saved one frame earlier, so holding the input returns true once.
		/// </summary>
		public bool GetButtonPressedOnce(PlayerIndex playerIndex, string name)
		{
			bool toReturn = false;

			inputList[playerIndex].TryGetValue(name + "KB", out var kb);
			if (kb != null)
				if (keyboardState.IsKeyDown((Keys)kb) && previousKeyboardState.IsKeyUp((Keys)kb))
					toReturn = true;

			inputList[playerIndex].TryGetValue(name + "Btn", out var btn);
			if (btn != null)
			{
				GamePadCapabilities caps = GamePad.GetCapabilities(playerIndex);
				if (caps.IsConnected)
					if (caps.GamePadType == GamePadType.GamePad)
						if (gamePadStates[playerIndex].IsButtonDown((Buttons)btn))
						{
							if (previousGamePadStates[playerIndex].IsButtonUp((Buttons)btn))
								toReturn = true;
						}
			}

			return toReturn;
		}

		public void Update()
		{
			// The old current state must become the previous one before the new state is read;
			// reversing these two steps would make them equal, and GetButtonPressedOnce would
			// never fire.
			previousKeyboardState = keyboardState;
			keyboardState = Keyboard.GetState();

			foreach (var playerIndex in (PlayerIndex[])Enum.GetValues(typeof(PlayerIndex)))
			{
				// Pads that are not connected keep their last stored states.
				if (GamePad.GetCapabilities(playerIndex).IsConnected)
				{
					previousGamePadStates[playerIndex] = gamePadStates[playerIndex];
					gamePadStates[playerIndex] = GamePad.GetState(playerIndex);
				}
			}
		}

		public void Save()
		{
			// The folder is created first because File.CreateText fails when the directory does
			// not exist.
			System.IO.Directory.CreateDirectory(Settings.Path);
			using (System.IO.TextWriter tw = System.IO.File.CreateText(Settings.Path + filename))
			{
				foreach (var pair in inputList)
				{
					// Writes a header such as "[PlayerOne]" followed by lines such as
					// "VerticalKB+=W". Enum values print by name through ToString, which is the
					// form Load parses back.
					tw.WriteLine("[Player" + pair.Key + "]");
					foreach (var pair2 in pair.Value)
				{
					tw.WriteLine(pair2.Key + "=" + pair2.Value.ToString());
				}
				}
			}
		}

		public void Load()
		{
			if (inputList == null)
				inputList = new Dictionary<PlayerIndex, Dictionary<string, object>>();

			try
			{
				using (System.IO.TextReader tr = System.IO.File.OpenText(Settings.Path + filename))
				{
					// header matches section headers. input matches name=value lines whose name ends
					// in a known suffix: group 1 is the full binding key, group 2 the suffix, and
					// group 3 the value name.
					var header = new Regex(@"^\[Player(One|Two|Three|Four)\]$");
					var input = new Regex(@"^(\w+(KB[+-]?|Btn|Axis))=(\w+)$");
					// Binding lines go to the section of the most recent header. A binding that
					// comes before any header has no section to write to, and the resulting
					// exception falls through to the defaults.
					PlayerIndex currPlayerIndex = PlayerIndex.One;
					object tmp = null;
					string line;
					while ((line = tr.ReadLine()) != null)
					{
						var headerMatch = header.Match(line);
						var inputmatch = input.Match(line);
						if (headerMatch.Success)
						{
							currPlayerIndex = (PlayerIndex)Enum.Parse(typeof(PlayerIndex), headerMatch.Groups[1].Captures[0].Value);
							// A repeated header starts its section over, dropping the bindings
							// read earlier for that player.
							inputList[currPlayerIndex] = new Dictionary<string, object>();
						}
						else if (inputmatch.Success)
						{
							var name = inputmatch.Groups[1].Captures[0].Value;
							switch (inputmatch.Groups[2].Captures[0].Value)
							{
							case ("KB+"):
							case ("KB-"):
							case ("KB"):
								// A value that is not a member of the enum skips only this line
								// through continue; Enum.Parse also accepts a plain number.
								try { tmp = Enum.Parse(typeof(Keys), inputmatch.Groups[3].Captures[0].Value); }
								catch (Exception) { continue; }
								break;
							case ("Btn"):
								try { tmp = Enum.Parse(typeof(Buttons), inputmatch.Groups[3].Captures[0].Value); }
								catch (Exception) { continue; }
								break;
							case ("Axis"):
								try { tmp = Enum.Parse(typeof(GamePadAnalog), inputmatch.Groups[3].Captures[0].Value); }
								catch (Exception) { continue; }
								break;
							}
							// A later line with the same binding key overwrites the earlier one.
							inputList[currPlayerIndex][name] = tmp;
						}
					}
				}
			}
			catch
			{
				//Fallback values for besic functionality.
				inputList[PlayerIndex.One] = new Dictionary<string, object> {
					{ "VerticalKB+", Keys.W },
					{ "VerticalKB-", Keys.S },
					{ "VerticalAxis", GamePadAnalog.LeftStickVertical },
					{ "HorizontalKB+", Keys.D },
					{ "HorizontalKB-", Keys.A },
					{ "HorizontalAxis", GamePadAnalog.LeftStickHorizontal },
					{ "UseKB", Keys.C },
					{ "TrapKB", Keys.V },
					{ "PausedKB", Keys.R },

					{ "UseBtn", Buttons.A },
					{ "TrapBtn", Buttons.B },
					{ "PausedBtn", Buttons.Start },

					{ "BKB", Keys.V },
					{ "XKB", Keys.Z },
					{ "YKB", Keys.X },

					{ "BBtn", Buttons.B },
					{ "XBtn", Buttons.X },
					{ "YBtn", Buttons.Y },

					{ "NextTrapKB", Keys.E },
					{ "PreviousTrapKB", Keys.Q },

					{ "NextTrapBtn", Buttons.RightShoulder },
					{ "PreviousTrapBtn", Buttons.LeftShoulder },

					{ "MenuChooseKB", Keys.R },
					{ "MenuChooseBtn", Buttons.A },
					{ "ExitToMenuKB", Keys.Escape },
					{ "ExitToMenuBtn", Buttons.Back }
				};

				// Player Two's defaults use the arrow keys and keys on the right of the keyboard,
				// so both players can share one keyboard; both pads get the same button layout.
				inputList[PlayerIndex.Two] = new Dictionary<string, object> {
					{ "VerticalKB+", Keys.Up },
					{ "VerticalKB-", Keys.Down },
					{ "VerticalAxis", GamePadAnalog.LeftStickVertical },
					{ "HorizontalKB+", Keys.Right },
					{ "HorizontalKB-", Keys.Left },
					{ "HorizontalAxis", GamePadAnalog.LeftStickHorizontal },
					{ "UseKB", Keys.K },
					{ "TrapKB", Keys.L },
					{ "PausedKB", Keys.P },

					{ "UseBtn", Buttons.A },
					{ "TrapBtn", Buttons.B },
					{ "PausedBtn", Buttons.Start },

					{ "BKB", Keys.L },
					{ "XKB", Keys.I },
					{ "YKB", Keys.O },

					{ "BBtn", Buttons.B },
					{ "XBtn", Buttons.X },
					{ "YBtn", Buttons.Y },

					{ "NextTrapKB", Keys.M },
					{ "PreviousTrapKB", Keys.N },

					{ "NextTrapBtn", Buttons.RightShoulder },
					{ "PreviousTrapBtn", Buttons.LeftShoulder },

					{ "MenuChooseKB", Keys.P },
					{ "MenuChooseBtn", Buttons.A },
					{ "ExitToMenuKB", Keys.Back },
					{ "ExitToMenuBtn", Buttons.Back }
				};

				// Any failure to open or read the file, including a missing file, lands here.
				// Saving the defaults creates the file, so later runs load it instead of falling
				// back.
				Save();
			}
		}
	}
}
