/*
 * Handles input for the main menu and the settings screen while Logic is in the Menu state.
 * MenuInterface reads both players' sticks each frame and acts only when the inputDelay cooldown
 * allows, dispatching to MenuScreen or SettingsScreen by the settingsMenu flag. Every cursor move or
 * value change restarts inputDelay, so a held stick steps once per delay instead of every frame.
 * Choices write straight into the shared Logic: starting a game sets its State, and the settings
 * screen edits RoundTimer, RoundLimit and TrapsAreActiveImmediatly, then stores them with the
 * controller type through Settings.
 */
using LastMinuteGame.Core;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace LastMinuteGame.Game
{
    public class Menu
    {
        /// <summary>
        /// Its meaning depends on settingsMenu: 0 to 2 on the main menu, 0 to 4 on the settings
        /// screen. It is set to a valid index whenever the screen changes.
        /// </summary>
        private int chosenOption = 0; // 0 - start, 1 - settings, 2 - exit during choosing options
        private Logic gameLogic;
        private LastMinuteGame Game { get; set; }
        /// <summary>
        /// Input delay, built with 0.3. Input is ignored until it reports CanUse.
        /// </summary>
        private Cooldown inputDelay;
        public Menu(Logic game_logic, LastMinuteGame game)
        {
            settingsMenu = false;
            this.Game = game;
            gameLogic = game_logic;
            inputDelay = new Cooldown(0.3f, false);
        }

        private bool settingsMenu;

        /// <summary>
        /// These expose the current screen and cursor for other code to read.
        /// </summary>
        public bool GetSettMenu()
        {
            return settingsMenu;
        }
        public int GetChosenOption()
        {
            return chosenOption;
        }

        private float vertical1, horizontal1, vertical2, horizontal2;
        /// <summary>
        /// Either player's stick can drive the menu. A positive InvertedVertical moves to the next
        /// option and a negative one to the previous option, wrapping at both ends.
        /// </summary>
        public void MenuInterface(GameTime gameTime)
        {
            // Inverted because of layout
            vertical1 = this.Game.Input.GetAxis(PlayerIndex.One, "InvertedVertical");
            horizontal1 = this.Game.Input.GetAxis(PlayerIndex.One, "Horizontal");

            vertical2 = this.Game.Input.GetAxis(PlayerIndex.Two, "InvertedVertical");
            horizontal2 = this.Game.Input.GetAxis(PlayerIndex.Two, "Horizontal");

            // inputDelay is updated here rather than in Logic.Update, so the delay only runs while
            // the menu is shown.
            inputDelay.Update(gameTime, false);

            if (inputDelay.CanUse)
            {
                if (settingsMenu == false)
                    MenuScreen();
                else
                {
                    SettingsScreen();
                }
            }
        }

        /// <summary>
        /// Main menu: 0 starts a game, 1 opens settings, 2 exits. Example: on 0, a negative
        /// vertical wraps to 2 and a positive one moves to 1. The choose button is checked inside
        /// the case entered, so a press acts on the option selected before any move in the same
        /// call.
        /// </summary>
        private void MenuScreen()
        {
            switch (chosenOption) // top, middle, bottom
            {
                case 0:
                    if (vertical1 < 0 || vertical2 < 0)
                    {
                        chosenOption = 2;
                        inputDelay.ResetTimer();
                        if (inputDelay.CanUse)
                            inputDelay.StartTimer();

                    }
                    else if ((vertical1 > 0 || vertical2 > 0))
                    {
                        chosenOption = 1;
                        inputDelay.ResetTimer();
                        if (inputDelay.CanUse)
                            inputDelay.StartTimer();
                    }
                    // StateGame.Start runs before State becomes IntroScreen; Logic.Update then
                    // waits there for a continue press.
                    if (this.Game.Input.GetButtonPressedOnce(PlayerIndex.One, "MenuChoose") || this.Game.Input.GetButtonPressedOnce(PlayerIndex.Two, "MenuChoose"))
                    {
                        gameLogic.StateGame.Start();
                        gameLogic.State = GameState.IntroScreen;
                    }
                    break;
                case 1:
                    if (vertical1 < 0 || vertical2 < 0)
                    {
                        chosenOption = 0;
                        inputDelay.ResetTimer();
                        if (inputDelay.CanUse)
                            inputDelay.StartTimer();
                    }

                    else if (vertical1 > 0 || vertical2 > 0)
                    {
                        chosenOption = 2;
                        inputDelay.ResetTimer();
                        if (inputDelay.CanUse)
                            inputDelay.StartTimer();
                    }

                    if (this.Game.Input.GetButtonPressedOnce(PlayerIndex.One, "MenuChoose") || this.Game.Input.GetButtonPressedOnce(PlayerIndex.Two, "MenuChoose"))
                    {
                        // The cursor is reset to 0 so the settings screen opens on its first row.
                        settingsMenu = true;
                        chosenOption = 0;
                    }
                    break;

                case 2:
                    if (vertical1 < 0 || vertical2 < 0)
                    {
                        chosenOption = 1;
                        inputDelay.ResetTimer();
                        if (inputDelay.CanUse)
                            inputDelay.StartTimer();
                    }

                    else if (vertical1 > 0 || vertical2 > 0)
                    {
                        chosenOption = 0;
                        inputDelay.ResetTimer();
                        if (inputDelay.CanUse)
                            inputDelay.StartTimer();
                    }

                    if (this.Game.Input.GetButtonPressedOnce(PlayerIndex.One, "MenuChoose") || this.Game.Input.GetButtonPressedOnce(PlayerIndex.Two, "MenuChoose"))
                    {
                        this.Game.Exit();
                    }
                    break;
            }


        }

        /// <summary>
        /// Settings screen: row 0 is round length, 1 round count, 2 instant traps, 3 controller
        /// type, 4 save and return. Vertical moves wrap as on the main menu, and horizontal input
        /// changes the values of rows 0 and 1.
        /// </summary>
        private void SettingsScreen()
        {
            switch (chosenOption)
            {
                case 0:
                    if (vertical1 < 0 || vertical2 < 0)
                    {
                        chosenOption = 4;
                        inputDelay.ResetTimer();
                        if (inputDelay.CanUse)
                            inputDelay.StartTimer();
                    }
                    else if ((vertical1 > 0 || vertical2 > 0))
                    {
                        chosenOption = 1;
                        inputDelay.ResetTimer();
                        if (inputDelay.CanUse)
                            inputDelay.StartTimer();
                    }
                    // RoundTimer steps by 5 up to 120, and a decrease needs a value above 30.
                    // Example: at 35 a left push gives 30, and further left pushes do nothing.
                    // Logic applies the new value at the start of the next day or night phase.
                    if ((horizontal1 < 0 || horizontal2 < 0) && gameLogic.RoundTimer > 30)
                    {
                        gameLogic.RoundTimer -= 5;
                        inputDelay.SetTime(.1f);
                        if (inputDelay.CanUse)
                            inputDelay.StartTimer();
                    }
                    else if ((horizontal1 > 0 || horizontal2 > 0) && gameLogic.RoundTimer < 120)
                    {
                        gameLogic.RoundTimer += 5;
                        inputDelay.SetTime(.1f);
                        if (inputDelay.CanUse)
                            inputDelay.StartTimer();
                    }
                    break;
                case 1:
                    if (vertical1 < 0 || vertical2 < 0)
                    {
                        chosenOption = 0;
                        inputDelay.ResetTimer();
                        if (inputDelay.CanUse)
                            inputDelay.StartTimer();
                    }

                    else if (vertical1 > 0 || vertical2 > 0)
                    {
                        chosenOption = 2;
                        inputDelay.ResetTimer();
                        if (inputDelay.CanUse)
                            inputDelay.StartTimer();
                    }
                    // RoundLimit steps by 1 and is kept between 2 and 10 the same way. Logic's
                    // round summary compares RoundCount against it to decide when the game ends.
                    if ((horizontal1 < 0 || horizontal2 < 0) && gameLogic.RoundLimit > 2)
                    {
                        gameLogic.RoundLimit -= 1;
                        inputDelay.SetTime(.1f);
                        if (inputDelay.CanUse)
                            inputDelay.StartTimer();
                    }
                    else if ((horizontal1 > 0 || horizontal2 > 0) && gameLogic.RoundLimit < 10)
                    {
                        gameLogic.RoundLimit += 1;
                        inputDelay.SetTime(.1f);
                        if (inputDelay.CanUse)
                            inputDelay.StartTimer();
                    }


                    break;
                case 2:
                    if (vertical1 < 0 || vertical2 < 0)
                    {
                        chosenOption = 1;
                        inputDelay.ResetTimer();
                        if (inputDelay.CanUse)
                            inputDelay.StartTimer();
                    }

                    else if (vertical1 > 0 || vertical2 > 0)
                    {
                        chosenOption = 3;
                        inputDelay.ResetTimer();
                        if (inputDelay.CanUse)
                            inputDelay.StartTimer();
                    }

                    // Toggled by a single press of the Paused button, not MenuChoose.
                    if (this.Game.Input.GetButtonPressedOnce(PlayerIndex.One, "Paused") || this.Game.Input.GetButtonPressedOnce(PlayerIndex.Two, "Paused"))
                    {
                        gameLogic.TrapsAreActiveImmediatly = !gameLogic.TrapsAreActiveImmediatly;
                    }
                    break;
                case 3:
                    if (vertical1 < 0 || vertical2 < 0)
                    {
                        chosenOption = 2;
                        inputDelay.ResetTimer();
                        if (inputDelay.CanUse)
                            inputDelay.StartTimer();
                    }

                    else if (vertical1 > 0 || vertical2 > 0)
                    {
                        chosenOption = 4;
                        inputDelay.ResetTimer();
                        if (inputDelay.CanUse)
                            inputDelay.StartTimer();
                    }
                    // Uses GetButton, not a single-press check, so a held button switches between
                    // XboxOne and Ps4 again each time inputDelay allows input. The cursor stays on
                    // row 3.
                    if (this.Game.Input.GetButton(PlayerIndex.One, "MenuChoose") || this.Game.Input.GetButton(PlayerIndex.Two, "MenuChoose"))
                    {
                        if (Controller.ControllerType == ControllerType.XboxOne)
                            Controller.ControllerType = ControllerType.Ps4;
                        else
                            Controller.ControllerType = ControllerType.XboxOne;
                        chosenOption = 3;
                        inputDelay.ResetTimer();
                        if (inputDelay.CanUse)
                            inputDelay.StartTimer();
                    }
                    break;
                case 4:
                    if (vertical1 < 0 || vertical2 < 0)
                    {
                        chosenOption = 3;
                        inputDelay.ResetTimer();
                        if (inputDelay.CanUse)
                            inputDelay.StartTimer();
                    }

                    else if (vertical1 > 0 || vertical2 > 0)
                    {
                        chosenOption = 0;
                        inputDelay.ResetTimer();
                        if (inputDelay.CanUse)
                            inputDelay.StartTimer();
                    }
                    // Stores all four settings, reloads images for the chosen controller type and
                    // returns to the main menu with the cursor on Settings (1). Logic already uses
                    // the edited values before this; saving only records them through Settings.
                    if (this.Game.Input.GetButton(PlayerIndex.One, "MenuChoose") || this.Game.Input.GetButton(PlayerIndex.Two, "MenuChoose"))
                    {
                        Settings.Set<float>(SettingsCategory.Game, "RoundTime", gameLogic.RoundTimer);
                        Settings.Set<int>(SettingsCategory.Game, "RoundLimit", gameLogic.RoundLimit);
                        Settings.Set<bool>(SettingsCategory.Game, "TrapsWorkingAfterPlacingInstatly", gameLogic.TrapsAreActiveImmediatly);
                        Settings.Set<ControllerType>(SettingsCategory.Game, "ControllerTyp", Controller.ControllerType);
                        Game.InitializeImages(Controller.ControllerType);
                        settingsMenu = false;
                        chosenOption = 1;
                        inputDelay.ResetTimer();
                        if (inputDelay.CanUse)
                            inputDelay.StartTimer();
                    }
                    break;
            }


        }
    }
}
