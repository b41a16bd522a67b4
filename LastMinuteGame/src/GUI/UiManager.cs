/*
 * Draws every screen of the game through one shared SpriteBatch: the intro, main and settings
 * menus, the ready and pause screens, round and final summaries, and the in-play overlay. It reads
 * game state from the LastMinuteGame object and its GameLogic, and does not change that state. The
 * static Init caches the back-buffer size and builds two anchor tables; the constructor calls it
 * first, because every later position is taken from those tables. Each public Draw method opens
 * and closes its own Begin/End pair, so callers must not call one inside another batch. During
 * play, DrawSprites draws the shared full-screen overlay, and DrawGame switches the device
 * viewport for each player before drawing that player's interface, flying button and minigame
 * prompts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using LastMinuteGame.Game;
using LastMinuteGame.Core;

using Animation2D;

namespace LastMinuteGame.GUI
{
    /// <summary>
    /// Holds the per-player overlay state that other code fills in: text lines, progress values and
    /// flying buttons. The game loop then calls the matching Draw method for the current screen.
    /// </summary>
    public class UiManager : GameComponent
    {
        SpriteBatch spriteBatch;

        #region General

        /// <summary>
        /// Fraction of a player's viewport height used as the baseline for minigame text, button
        /// icons and the progress bar. With the default 0.8 and a 1080-pixel viewport, the baseline
        /// is y = 864.
        /// </summary>
        public float TextHeightFactor { get; set; }

        /// <summary>
        /// One-pixel texture stretched into rectangles and coloured by tint. The constructor fills
        /// it with black, while DrawMenu and DrawProgressBar refill it with white; the split-screen
        /// divider is tinted black, so it comes out black with either fill.
        /// </summary>
        private Texture2D pixel;
        private Texture2D menuPixels;

        private string resultText;

        /// <summary>
        /// Static and shared by all instances; each call to Init overwrites them.
        /// </summary>
        private static int screenWidth;
        private static int screenHeight;

        #endregion

        #region Local Sprite fonts

        public Dictionary<string, SpriteFont> Fonts { get; set; }

        #endregion

        #region Local Lists
        
        /// <summary>
        /// One UserInterface per player, in the same order as LastMinuteGame.Players and Cameras.
        /// </summary>
        public UserInterface[] PlayerInterfaces { 
            get; 
            internal set; 
        }

        public Sprite PauseScreen { get; set; }
        public Sprite IntroScreen { get; set; }
        public Sprite RoundSummaryScreen { get; set; }

        public Sprite Blackboard { get; set;  }

        public LastMinuteGame LastMinuteGame { get; set; }

        /// <summary>
        /// One list of prompt lines per player. Entries start as null, and DrawPlayerText draws
        /// nothing for a null entry.
        /// </summary>
        public List<string>[] PlayerTexts { get; set; }

        /// <summary>
        /// Both entries are reset to empty strings at the start of every DrawSprites call.
        /// </summary>
        public string[] PlayerIntels { get; set; }

        /// <summary>
        /// One progress bar per player.
        /// If null, it will not be displayed.
        /// </summary>
        public float?[] PlayerMinigameProgressBars { get; set; }

        /// <summary>
        /// Only the keys "Use", "B", "X" and "Y" are present. Looking up any other button name
        /// through the indexer in DrawMinigameButtons would throw.
        /// </summary>
        public Dictionary<string, Texture2D> GamepadIcons { get; set; }

        /// <summary>
        /// Scale shared by the static minigame icons and the flying buttons, so both appear at the
        /// same size.
        /// </summary>
        private static Vector2 iconsScale = new Vector2(0.4f, 0.4f);

        #endregion

        #region Other definitions & constructors
        /// <summary>
        /// Anchors in full-screen coordinates. With a 1920x1080 back buffer, Center is (960, 540)
        /// and RightBottom is (1920, 1080).
        /// </summary>
        public static Dictionary<ScreenAlignment, Vector2> AbsolutePosition;

        /// <summary>
        /// The same anchors squeezed into half the screen width, for one player's split-screen
        /// half: the centre column sits at a quarter of the width and the right column at half. At
        /// 1920x1080, Center is (480, 540).
        /// </summary>
        public static Dictionary<ScreenAlignment, Vector2> PlayerInterfacePosition;

        /// <summary>
        /// Must run before AbsolutePosition or PlayerInterfacePosition is read. Any later change in
        /// back-buffer size only takes effect after Init is called again.
        /// </summary>
        public static void Init(PresentationParameters pp)
        {
            screenWidth = pp.BackBufferWidth;
            screenHeight = pp.BackBufferHeight;

            AbsolutePosition = new Dictionary<ScreenAlignment, Vector2>()
            {
                { ScreenAlignment.LeftTop,new Vector2(0,0)},
                { ScreenAlignment.LeftCenter, new Vector2(0, screenHeight*0.5f)},
                { ScreenAlignment.LeftBottom,new Vector2(0, screenHeight)},

                { ScreenAlignment.CenterTop,new Vector2(screenWidth*0.5f, 0)},
                { ScreenAlignment.Center,new Vector2(screenWidth*0.5f, screenHeight*0.5f)},
                { ScreenAlignment.CenterBottom,new Vector2(screenWidth*0.5f, screenHeight)},

                { ScreenAlignment.RightTop, new Vector2(screenWidth, 0)},
                { ScreenAlignment.RightCenter, new Vector2(screenWidth, screenHeight*0.5f)},
                { ScreenAlignment.RightBottom, new Vector2(screenWidth, screenHeight)}

            };

            PlayerInterfacePosition = new Dictionary<ScreenAlignment, Vector2>()
            {
                { ScreenAlignment.LeftTop,new Vector2(0,0)},
                { ScreenAlignment.LeftCenter, new Vector2(0, screenHeight*0.5f)},
                { ScreenAlignment.LeftBottom,new Vector2(0, screenHeight)},

                { ScreenAlignment.CenterTop,new Vector2(screenWidth*0.25f, 0)},
                { ScreenAlignment.Center,new Vector2(screenWidth*0.25f, screenHeight*0.5f)},
                { ScreenAlignment.CenterBottom,new Vector2(screenWidth*0.25f, screenHeight)},

                { ScreenAlignment.RightTop, new Vector2(screenWidth*0.5f, 0)},
                { ScreenAlignment.RightCenter, new Vector2(screenWidth*0.5f, screenHeight*0.5f)},
                { ScreenAlignment.RightBottom, new Vector2(screenWidth*0.5f, screenHeight)}

            };
        }

        public UiManager(LastMinuteGame game, SpriteBatch spriteBatch,
            Dictionary<string, SpriteFont> fonts, Dictionary<string, Texture2D> iconTextures,
            Texture2D pauseScreen, Texture2D introScreen, Texture2D roundSummaryScreen, Texture2D blackboard,
            float textHeightFactor = 0.8f
        )
            : base(game)
        {
            // Called first because the Blackboard position and each UserInterface below read the
            // static anchor tables.
            UiManager.Init(game.GraphicsDevice.PresentationParameters);

            this.LastMinuteGame = game;
            this.spriteBatch = spriteBatch;

            this.Fonts = fonts;
            this.TextHeightFactor = textHeightFactor;

            // The texture must receive data before it is drawn; a fresh 1x1 texture has no defined
            // content until SetData is called.
            this.pixel = new Texture2D(game.GraphicsDevice, 1, 1);
            this.pixel.SetData(new[] { Color.Black });

            this.menuPixels = new Texture2D(game.GraphicsDevice, 1, 1);

            // Throws if iconTextures is missing any of these four keys. The whole dictionary is
            // also passed on to each UserInterface.
            GamepadIcons = new Dictionary<string, Texture2D>();
            GamepadIcons["Use"] = iconTextures["Use"];
            GamepadIcons["B"] = iconTextures["B"];
            GamepadIcons["X"] = iconTextures["X"];
            GamepadIcons["Y"] = iconTextures["Y"];
            
            // Arrays here and at the end of the constructor are sized from the player count at
            // construction time. Players added later would have no slot.
            PlayerInterfaces = new UserInterface[game.Players.Count];
            for (int i = 0; i < game.Players.Count; i++) {
                PlayerInterfaces[i] = new UserInterface(game, game.Players[i], iconTextures, PlayerInterfacePosition, Fonts["spriteFont18"]);
            }
            
            // Figure out the screens
            this.PauseScreen = new Sprite(pauseScreen, new Vector2(screenWidth / 2f, screenHeight / 2f));
            this.IntroScreen = new Sprite(introScreen, new Vector2(screenWidth / 2f, screenHeight / 2f));
            this.RoundSummaryScreen = new Sprite(roundSummaryScreen, new Vector2(screenWidth / 2f, screenHeight / 2f));
            // Places the blackboard's reference point below top centre by half of its height
            // scaled by 0.4, the same factor used as its Scale. A 500-pixel-tall texture lands at
            // y = 500 / 2 * 0.4 = 100.
            this.Blackboard = new Sprite(blackboard, UiManager.AbsolutePosition[ScreenAlignment.CenterTop] + Vector2.UnitY * blackboard.Height / 2f * 0.4f);

            // The full-screen images are scaled against a 1080-pixel height: at 720 the scale is
            // 0.667, and at 1440 it is 1.333.
            this.PauseScreen.Scale = screenHeight / 1080f;
            this.IntroScreen.Scale = screenHeight / 1080f;
            this.RoundSummaryScreen.Scale = screenHeight / 1080f;
            this.Blackboard.Scale = 0.4f;

            // PlayerTexts, PlayerIntels and the progress values all start as null, which the draw
            // methods treat as nothing to show.
            this.PlayerTexts = new List<string>[game.Players.Count];
            this.PlayerIntels = new string[game.Players.Count];
            this.playersFlyingButtons = new MagicFlyingPressedButton[game.Players.Count];
            this.PlayerMinigameProgressBars = new float?[game.Players.Count];
        }
        #endregion

        #region Game main draw methods
        /// <summary>
        /// One flying feedback icon per player. ShowPressedButton replaces a slot, and no code here
        /// sets a slot back to null, so once set it is passed to MagicFlyingPressedButton every
        /// playing frame.
        /// </summary>
        private MagicFlyingPressedButton[] playersFlyingButtons;
        /// <summary>
        /// Draws the intro image with a prompt 40 pixels above the bottom centre. The button word
        /// follows the controller type: "Menu" for XboxOne, "Start" for any other type.
        /// </summary>
        public void DrawInputIntro()
        {
            this.spriteBatch.Begin();

            IntroScreen.Draw(spriteBatch, IntroScreen.Scale);
            DrawStringOutlined(Fonts["spriteFont18"], "Press " + (Controller.ControllerType == ControllerType.XboxOne ? "Menu" : "Start") + " to continue...", ScreenAlignment.CenterBottom, new Vector2(0, -40f), TextAlignment.Center, Color.White, 5f);

            this.spriteBatch.End();
        }
        #endregion

        #region Local Draw Methods
        // Allows to draw (set of string) with the wanted alignment
        public void DrawString(SpriteFont font, string text, ScreenAlignment screenAlign, Vector2 offset, TextAlignment textAlign, Color color)
        {
            // The origin passed to SpriteBatch.DrawString sets which point of the text lands on
            // the anchor. Centre alignment uses half the measured size, so for text 200x40 the
            // origin is (100, 20).
            Vector2 size = font.MeasureString(text);

            Vector2 textSize = size * 0.5f;
            // Left alignment moves the origin X to 0, so the text starts at the anchor. Right
            // alignment moves it to the full width (200 in the example), so the text ends at the
            // anchor. Vertical placement is always centred.
            if (textAlign == TextAlignment.Left) { textSize.X -= size.X / 2; }
            if (textAlign == TextAlignment.Right) { textSize.X += size.X / 2; }

            Vector2 texPos = AbsolutePosition[screenAlign] + offset;

            this.spriteBatch.DrawString(font, text, texPos, color, 0f, textSize, 1f, SpriteEffects.None, 0f);
        }

        // Allows to draw (set of string) with the wanted alignment
        public void DrawStringOutlined(SpriteFont font, string text, ScreenAlignment screenAlign, Vector2 offset, TextAlignment textAlign, Color color, float outlineSize)
        {
            // Draws black copies along the four diagonals in half-pixel steps while i <
            // outlineSize * 2. For outlineSize 5 that is i = 1..9, which gives offsets of 0.5 to
            // 4.5 pixels and 36 black draws. A size of 0.5 or less draws no outline.
            for (int i = 1; i < outlineSize * 2; i++)
            {
                DrawString(font, text, screenAlign, offset + new Vector2(i * 0.5f, i * 0.5f), textAlign, Color.Black);
                DrawString(font, text, screenAlign, offset + new Vector2(-i * 0.5f, i * 0.5f), textAlign, Color.Black);
                DrawString(font, text, screenAlign, offset + new Vector2(i * 0.5f, -i * 0.5f), textAlign, Color.Black);
                DrawString(font, text, screenAlign, offset + new Vector2(-i * 0.5f, -i * 0.5f), textAlign, Color.Black);
            }

            // The coloured text comes last so it sits on top of the black copies.
            DrawString(font, text, screenAlign, offset, textAlign, color);
        }

        /// <summary>
        /// Shows a Gamepad button icon that "flies" and disappears quickly.
        /// Intended to be a feedback to the player when a gesture is recognized.
        /// </summary>
        /// <param name="playerIndex"></param>
        /// <param name="button"></param>
        public void ShowPressedButton(PlayerIndex playerIndex, string button)
        {
            Texture2D texture;
            // An unknown button name is silently ignored and leaves the previous flying button in
            // place.
            if (GamepadIcons.TryGetValue(button, out texture))
            {
                var index = (int)playerIndex;
                Viewport viewPort = LastMinuteGame.Cameras[index].Viewport;
                List<string> playerText = PlayerTexts[index];

                // Coordinates are relative to the player's viewport. The width is halved with
                // integer division before 43 is added, so a 960-wide viewport gives x = 523.
                float x = viewPort.Width / 2 + 43;
                // The icon is raised 30 pixels for each of the player's text lines. With height
                // 1080, factor 0.8 and two lines, y = 864 - 60 = 804; with no text list, y = 864.
                float y = viewPort.Height * TextHeightFactor - (playerText != null ? playerText.Count : 0) * 30;
                Vector2 position = new Vector2(x, y);

                float angle = 1.3148971f;

                // Replaces any flying button this player already had, so a fast second press
                // restarts the effect rather than adding a second icon.
                playersFlyingButtons[index] = new MagicFlyingPressedButton(texture, position, iconsScale, angle, spriteBatch);
            }
        }
        #endregion

        #region Local Private Draw Methods
        /// <summary>
        /// Sets the device viewport itself, so the coordinates below are relative to the player's
        /// half of the screen. It returns early on null, before touching the viewport.
        /// </summary>
        protected void DrawPlayerText(Viewport viewPort, List<string> playerText)
        {
            if (playerText == null) 
                return;

            var color = Color.White;

            // Begin drawing
            Game.GraphicsDevice.Viewport = viewPort;

            // Begin a sprite batch
            spriteBatch.Begin();

            // Draw the string
            for (var i = 0; i < playerText.Count; i++)
            {
                // Each line is centred separately, using half of its measured width.
                var xOffset = viewPort.Width / 2 - Fonts["testFont"].MeasureString(
                    playerText[i]).X / 2;
                // The block's top is raised 25 pixels per line. Three lines at height 1080 and
                // factor 0.8 start at y = 864 - 75 = 789.
                var yOffset = viewPort.Height * TextHeightFactor - playerText.Count * 25;
                // Every line is drawn at the same position but prefixed with i newlines, so the
                // font's own line spacing stacks the lines.
                spriteBatch.DrawString(Fonts["testFont"], new String('\n', i) + playerText[i],
                    new Vector2(xOffset, yOffset), color);
            }

            // End the sprite batch
            spriteBatch.End();
        }

        /// <summary>
        /// Does not set the viewport, so it draws in whatever viewport is current. DrawGame sets
        /// the player's viewport before calling it.
        /// </summary>
        protected void DrawMinigameButtons(Viewport viewPort, ButtonsMinigame minigame)
        {
            // With no button to press there is nothing to draw, and the exit button is skipped
            // too.
            if (String.IsNullOrEmpty(minigame.CurrentButtonToPress)) {
                return;
            }

            // Places the icon 16 pixels left of where the centred information text ends, so the
            // icon overlaps the end of that text.
            float x = viewPort.Width / 2 + Fonts["testFont"].MeasureString(minigame.InformationNextButton).X / 2 - 16;
            float y = viewPort.Height * TextHeightFactor - 60;
            Vector2 nextButtonPosition = new Vector2(x, y);

            Vector2 exitButtonPosition = Vector2.One;
            // When an exit button exists, the next-button icon moves up 25 pixels and the exit
            // icon takes the row below. At height 1080 and factor 0.8, the next icon goes to y =
            // 779 and the exit icon to y = 834; without an exit button, the next icon sits at y =
            // 804.
            if (!String.IsNullOrEmpty(minigame.ExitButton)) {
                y -= 25;
                nextButtonPosition = new Vector2(x, y);

                float x2 = viewPort.Width / 2 + Fonts["testFont"].MeasureString(minigame.InformationExitButton).X / 2 - 16;
                float y2 = viewPort.Height * TextHeightFactor - 30;
                exitButtonPosition = new Vector2(x2, y2);
            }

            this.spriteBatch.Begin();

            this.spriteBatch.Draw(GamepadIcons[minigame.CurrentButtonToPress],
                nextButtonPosition, null, Color.White, 0.0f, Vector2.Zero, iconsScale, SpriteEffects.None, 0);

            if (!String.IsNullOrEmpty(minigame.ExitButton))
                this.spriteBatch.Draw(GamepadIcons[minigame.ExitButton],
                    exitButtonPosition, null, Color.White, 0.0f, Vector2.Zero, iconsScale, SpriteEffects.None, 0);

            this.spriteBatch.End();
        }

        /// <summary>
        /// Progress outside 0..1 is clamped first, so a value of 1.4 draws a full bar and -0.2 an
        /// empty one.
        /// </summary>
        protected void DrawProgressBar(Viewport viewPort, float progress, Rectangle position, int borderThickness, Color backgroundColor, Color fillColor, Color borderColor)
        {
            if (progress < 0) {
                progress = 0;
            }
            else if (progress > 1.0f) {
                progress = 1.0f;
            } 

            Game.GraphicsDevice.Viewport = viewPort;
            
            // The texture is refilled with white so that each draw below takes exactly the tint
            // colour.
            this.pixel.SetData(new[] { Color.White });

            // Order matters because each rectangle paints over the last: the border is a rectangle
            // grown by borderThickness on every side, then the background covers its inside, then
            // the fill covers the left part. For (330, 876, 300, 12), thickness 2 and progress
            // 0.5, the border is (328, 874, 304, 16) and the fill is 150 pixels wide.
            this.spriteBatch.Begin();
            // Border
            this.spriteBatch.Draw(this.pixel,
                new Rectangle(position.X - borderThickness, position.Y - borderThickness, position.Width + borderThickness * 2, position.Height + borderThickness * 2), borderColor);
            // Background
            this.spriteBatch.Draw(this.pixel, position, backgroundColor);
            // Filling
            this.spriteBatch.Draw(this.pixel, 
                new Rectangle(position.X, position.Y, (int)(position.Width * progress), position.Height), fillColor);
            this.spriteBatch.End();
        }

        /// <summary>
        /// A null value means this player has no bar, and nothing is drawn.
        /// </summary>
        protected void DrawMinigameProgressBar(Viewport viewPort, float? progress)
        {
            if (!progress.HasValue) {
                return;
            }
            
            Color backgroundColor = Color.OrangeRed;
            Color fillColor = Color.SpringGreen;
            Color borderColor = Color.Black;

            int borderThickness = 2;

            int verticalMargin = 0;
            int barWidth = 300;
            int barHeight = 12;

            // The bar is centred horizontally; a 960-wide viewport gives barX = 480 - 150 = 330.
            int barX = viewPort.Width / 2 - barWidth / 2;
            // The bar sits one bar height below the text baseline: 1080 * 0.8 + 12 = 876.
            int barY = (int)(viewPort.Height * TextHeightFactor + barHeight + verticalMargin);

            // OrangeRed is passed as the background colour and SpringGreen as the fill.
            DrawProgressBar(viewPort, progress.Value, new Rectangle(barX, barY, barWidth, barHeight), borderThickness, backgroundColor, fillColor, borderColor);
        }
        #endregion

        #region Screens Draw Methods
        /// <summary>
        /// Shows either the main menu or the settings menu, depending on GetSettMenu. In both, the
        /// entry whose index equals GetChosenOption is drawn red; an index outside the listed range
        /// leaves every entry white.
        /// </summary>
        public void DrawMenu() 
        {
            spriteBatch.Begin();

            var option0Color = Color.White;
            var option1Color = Color.White;
            var option2Color = Color.White;
            var option3Color = Color.White;
            var option4Color = Color.White;


            // Both textures receive data inside the batch. Only pixel is drawn here, stretched
            // over the whole screen and tinted black as the background.
            this.pixel.SetData(new[] { Color.White });
            this.menuPixels.SetData(new[] { Color.Black });

            this.spriteBatch.Draw(this.pixel, new Rectangle(0, 0, screenWidth, screenHeight), Color.Black);

            // Main menu: the indexes 0, 1 and 2 map to START GAME, SETTINGS and EXIT.
            if (!this.LastMinuteGame.GameLogic.Menu.GetSettMenu()) {
                spriteBatch.DrawString(Fonts["titleSpriteFont72"], "MILKY THIEVES", new Vector2(screenWidth * 0.1f, screenHeight * 0.15f), Color.White);

                if (this.LastMinuteGame.GameLogic.Menu.GetChosenOption() == 0)
                    option0Color = Color.Red;

                else if (this.LastMinuteGame.GameLogic.Menu.GetChosenOption() == 1)
                    option1Color = Color.Red;

                else if (this.LastMinuteGame.GameLogic.Menu.GetChosenOption() == 2)
                    option2Color = Color.Red;

                spriteBatch.DrawString(Fonts["menuSpriteFont36"], "START GAME", new Vector2(screenWidth * 0.1f, screenHeight * 0.4f), option0Color);
                spriteBatch.DrawString(Fonts["menuSpriteFont36"], "SETTINGS", new Vector2(screenWidth * 0.1f, screenHeight * 0.5f), option1Color);
                spriteBatch.DrawString(Fonts["menuSpriteFont36"], "EXIT", new Vector2(screenWidth * 0.1f, screenHeight * 0.6f), option2Color);
            }

            else {
                // Settings menu: the indexes 0 to 4 map to round time, round limit, traps,
                // controller, and exit and save.
                if (this.LastMinuteGame.GameLogic.Menu.GetChosenOption() == 0)
                    option0Color = Color.Red;

                else if (this.LastMinuteGame.GameLogic.Menu.GetChosenOption() == 1)
                    option1Color = Color.Red;

                else if (this.LastMinuteGame.GameLogic.Menu.GetChosenOption() == 2)
                    option2Color = Color.Red;

                else if (this.LastMinuteGame.GameLogic.Menu.GetChosenOption() == 3)
                    option3Color = Color.Red;

                else if (this.LastMinuteGame.GameLogic.Menu.GetChosenOption() == 4)
                    option4Color = Color.Red;

                spriteBatch.DrawString(Fonts["menuSpriteFont36"], "SETTINGS", new Vector2(screenWidth * 0.1f, screenHeight * 0.15f), Color.White);
                spriteBatch.DrawString(Fonts["menuSpriteFont36"], "ROUND TIME : " + LastMinuteGame.GameLogic.RoundTimer.ToString(), new Vector2(screenWidth * 0.1f, screenHeight * 0.35f), option0Color);
                spriteBatch.DrawString(Fonts["menuSpriteFont36"], "ROUND LIMIT : " + LastMinuteGame.GameLogic.RoundLimit.ToString(), new Vector2(screenWidth * 0.1f, screenHeight * 0.45f), option1Color);
                spriteBatch.DrawString(Fonts["menuSpriteFont36"], "TRAPS ACTIVE WHOLE TIME: " + (LastMinuteGame.GameLogic.TrapsAreActiveImmediatly ? "ON" : "OFF"), new Vector2(screenWidth * 0.1f, screenHeight * 0.55f), option2Color);
                // The controller line reads "XBOX ONE" when ControllerType is XboxOne and "PS4"
                // for any other type.
                spriteBatch.DrawString(Fonts["menuSpriteFont36"], "CONTROLLER: " + (Controller.ControllerType == ControllerType.XboxOne ? "XBOX ONE" : "PS4"), new Vector2(screenWidth * 0.1f, screenHeight * 0.65f), option3Color);
                spriteBatch.DrawString(Fonts["menuSpriteFont36"], "EXIT & SAVE", new Vector2(screenWidth * 0.1f, screenHeight * 0.8f), option4Color);
            }

            spriteBatch.End();
        }

        /// <summary>
        /// Reuses the pause image as the backdrop. "Ready" appears on each player's side once that
        /// player's continue request is set.
        /// </summary>
        public void DrawPreGameScreen() {
            this.spriteBatch.Begin();

            PauseScreen.Draw(spriteBatch, PauseScreen.Scale);
            // Player one's label is left-aligned 136 pixels in from the bottom-left corner, and
            // player two's mirrors it from the bottom-right corner.
            if (LastMinuteGame.GameLogic.ContinueRequestPlayerOne)
            {

                DrawStringOutlined(Fonts["menuSpriteFont36"], "Ready", ScreenAlignment.LeftBottom, new Vector2(136f, -350f), TextAlignment.Left, Color.White, 5f);
            }
            if (LastMinuteGame.GameLogic.ContinueRequestPlayerTwo)
            {
                DrawStringOutlined(Fonts["menuSpriteFont36"], "Ready", ScreenAlignment.RightBottom, new Vector2(-136f, -350f), TextAlignment.Right, Color.White, 5f);
            }
            


            this.spriteBatch.End();
        }

        /// <summary>
        /// Lists each player's per-round counts in a column, with rows 108 pixels apart from y =
        /// 324 to y = 756.
        /// </summary>
        public void DrawRoundSummary() 
        {
            this.spriteBatch.Begin();

            RoundSummaryScreen.Draw(spriteBatch, RoundSummaryScreen.Scale);

            for (int i = 0; i < LastMinuteGame.Players.Count; i ++ )
            {
                // The anchor is the ScreenAlignment whose numeric value is three times the player
                // index, so player 0 uses value 0 and player 1 uses value 3. A value with no entry
                // in AbsolutePosition would make DrawString throw.
                ScreenAlignment align = (ScreenAlignment)(i * 3);
                // The x offset grows with the player index: 96 pixels for player 0 and 192 for
                // player 1.
                DrawStringOutlined(Fonts["menuSpriteFont36"], "Points collected: " + LastMinuteGame.Players[i].PointsCollectedThisTurn, align, 
                    new Vector2((i + 1) * 96, 324), TextAlignment.Left, Color.White, 5f);
                DrawStringOutlined(Fonts["menuSpriteFont36"], "Dishes cooked: " + LastMinuteGame.Players[i].FoodCookedThisTurn, align, 
                    new Vector2((i + 1) * 96, 432), TextAlignment.Left, Color.White, 5f);
                DrawStringOutlined(Fonts["menuSpriteFont36"], "Dishes stolen: " + LastMinuteGame.Players[i].FoodStolenThisTurn, align, 
                    new Vector2((i + 1) * 96, 540), TextAlignment.Left, Color.White, 5f);
                DrawStringOutlined(Fonts["menuSpriteFont36"], "Traps placed: " + LastMinuteGame.Players[i].TrapsPlaced, align, 
                    new Vector2((i + 1) * 96, 648), TextAlignment.Left, Color.White, 5f);
                DrawStringOutlined(Fonts["menuSpriteFont36"], "Traps defused: " + LastMinuteGame.Players[i].TrapsDefused, align, 
                    new Vector2((i + 1) * 96, 756), TextAlignment.Left, Color.White, 5f);
            }
            
            this.spriteBatch.End();
        }

        /// <summary>
        /// "Ready" shows for a player whose pause flag is cleared. Each exit request is drawn in
        /// red on the other player's side: player one's at the bottom right and player two's at the
        /// bottom left.
        /// </summary>
        public void DrawPaused()
        {
            this.spriteBatch.Begin();

            PauseScreen.Draw(spriteBatch, PauseScreen.Scale);
            if (!LastMinuteGame.GameLogic.pausePlayerOne)
            {

                DrawStringOutlined(Fonts["menuSpriteFont36"], "Ready", ScreenAlignment.LeftBottom, new Vector2(136f, -350f), TextAlignment.Left, Color.White, 5f);
            }
            if (!LastMinuteGame.GameLogic.pausePlayerTwo)
            {
                DrawStringOutlined(Fonts["menuSpriteFont36"], "Ready", ScreenAlignment.RightBottom, new Vector2(-136f, -350f), TextAlignment.Right, Color.White, 5f);
            }
            if (LastMinuteGame.GameLogic.ExitPlayerOne)
            {
                DrawStringOutlined(Fonts["menuSpriteFont36"], "Exit request", ScreenAlignment.RightBottom, new Vector2(-150, -92), TextAlignment.Right, Color.Red, 5);
            }
            if (LastMinuteGame.GameLogic.ExitPlayerTwo)
            {
                DrawStringOutlined(Fonts["menuSpriteFont36"], "Exit request", ScreenAlignment.LeftBottom, new Vector2(150, -92), TextAlignment.Left, Color.Red, 5);
            }

            this.spriteBatch.End();
        }
        #endregion

        /// <summary>
        /// Draws the full-screen overlay of the playing phase in one batch: debug tile info, the
        /// split-screen divider, the blackboard, the phase name, the timer and pause requests. It
        /// indexes PlayerIntels at 0 and 1, so it needs at least two players.
        /// </summary>
        public void DrawSprites()
        {
            PlayerIntels[0] = "";
            PlayerIntels[1] = "";
            this.spriteBatch.Begin();

            // In debugging mode, each player's current tile and selected tile are printed 30 and
            // 60 pixels in from that player's anchor. A null tile skips its own line, but the next
            // line keeps its position.
            if (Settings.Get<bool>(SettingsCategory.Core, "DebuggingMode"))
            {
                string tileFormat = "Tile: {0},{1}";
                string selectedTileFormat = "SelectedTile: {0},{1}";

                string info = "";

                for (int i = 0; i < LastMinuteGame.Players.Count; i++)
                {
                    var position = Vector2.One * 30f;
                    if (LastMinuteGame.Players[i].CurrentTile != null)
                    {
                        info = String.Format(tileFormat, LastMinuteGame.Players[i].CurrentTile.Position.X, LastMinuteGame.Players[i].CurrentTile.Position.Y);
                        // Uses the same index-times-three anchor choice as DrawRoundSummary.
                        DrawString(Fonts["spriteFont18"], info, (ScreenAlignment)(i * 3), position, TextAlignment.Left, Color.White);
                    } 
                    position += Vector2.UnitY * 30f;
                    if(LastMinuteGame.Players[i].SelectedTile != null) {
                        info = String.Format(selectedTileFormat, LastMinuteGame.Players[i].SelectedTile.Position.X, LastMinuteGame.Players[i].SelectedTile.Position.Y);
                        DrawString(Fonts["spriteFont18"], info, (ScreenAlignment)(i * 3), position, TextAlignment.Left, Color.White);
                    }
                }
            }

            // Split screen backround
            spriteBatch.Draw(this.pixel, new Rectangle(screenWidth / 2 - 2, 0, 4, screenHeight), Color.Black);

            // Draw the Blackboard
            Blackboard.Draw(spriteBatch, Blackboard.Scale);

            // The start value is always replaced, because the three branches below cover every
            // state. Any state other than day or night shows its enum name.
            string stateString = "If you can read this, ask Dana to fix UI";
            if (LastMinuteGame.GameLogic.State == GameState.PlayingDay) {
                stateString = "Day";
            }
            else if (LastMinuteGame.GameLogic.State == GameState.PlayingNight) {
                stateString = "Night";
            }
            else {
                stateString = LastMinuteGame.GameLogic.State.ToString();
            }
            DrawString(Fonts["menuSpriteFont36"], stateString, 
                ScreenAlignment.CenterTop, Vector2.UnitY * 60, TextAlignment.Center, Color.White);

            // The round timer is rounded to whole units, so 12.5 shows as "12" and 13.5 as "14",
            // because Math.Round rounds halves to the even number.
            DrawString(Fonts["menuSpriteFont36"], Math.Round(LastMinuteGame.GameLogic.RoundTime.TimerValue, 0).ToString(), 
                ScreenAlignment.CenterTop, Vector2.UnitY * 120, TextAlignment.Center, Color.White);

            // Player one's pause request is right-aligned near the bottom-right corner, on the
            // right half.
            if(LastMinuteGame.GameLogic.pausePlayerOne)
            {
                DrawStringOutlined(Fonts["menuSpriteFont36"], "Pause request", ScreenAlignment.RightBottom, new Vector2(-20, -92), TextAlignment.Right, Color.White, 5);
            }

            if (LastMinuteGame.GameLogic.pausePlayerTwo)
            {
                // Player two's request is right-aligned 20 pixels left of the bottom centre, so it
                // ends just inside the left half.
                DrawStringOutlined(Fonts["menuSpriteFont36"], "Pause request", ScreenAlignment.CenterBottom, new Vector2(-20, -92), TextAlignment.Right, Color.White, 5);
            }

            this.spriteBatch.End();
        }

        /// <summary>
        /// For each player, sets that player's camera viewport and draws their interface. During
        /// day or night it also draws the flying button and the minigame prompts, so the overlay
        /// appears only while playing.
        /// </summary>
        internal void DrawGame(GameTime gameTime)
        {
            for (var i = 0; i < LastMinuteGame.Players.Count; i++)
            {
                // Draw the Player interface
                Game.GraphicsDevice.Viewport = LastMinuteGame.Cameras[i].Viewport;
                PlayerInterfaces[i].Draw(spriteBatch);

                // Outside day and night only the player interface is drawn, and the flying-button
                // timers do not advance.
                if (LastMinuteGame.GameLogic.State == GameState.PlayingDay ||
                    LastMinuteGame.GameLogic.State == GameState.PlayingNight)
                {
                    // The viewport is set again before the button draws, so it stays correct even
                    // if the interface draw changed it. The timer is updated after drawing, so the
                    // first frame shows the icon in its starting state.
                    if (playersFlyingButtons[i] != null) {
                        Game.GraphicsDevice.Viewport = LastMinuteGame.Cameras[i].Viewport;
                        playersFlyingButtons[i].ShowPressedButton();

                        playersFlyingButtons[i]?.Timer.Update(gameTime, false);
                    }

                    // Each player gets the first minigame owned by that Player; with none, no
                    // text, buttons or bar are drawn.
                    ButtonsMinigame minigame = LastMinuteGame.Minigames.FirstOrDefault(x => x.Player == LastMinuteGame.Players[i]);
                    if (minigame != null)
                    {
                        // The order matters: DrawPlayerText sets the viewport when the text is not
                        // null, and the button and bar draws run in the same viewport.
                        DrawPlayerText(LastMinuteGame.Cameras[i].Viewport, PlayerTexts[i]);

                        DrawMinigameButtons(LastMinuteGame.Cameras[i].Viewport, minigame);

                        DrawMinigameProgressBar(LastMinuteGame.Cameras[i].Viewport, PlayerMinigameProgressBars[i]);
                    }
                }
            }
        }

        /// <summary>
        /// Final results for exactly two players, read from Players[0] and Players[1]. Player one's
        /// column is anchored at the top left and player two's at top centre, each 96 pixels in,
        /// with rows at 30%, 40%, 50% and 60% of the screen height.
        /// </summary>
        public void DrawGameScore()
        {
            this.spriteBatch.Begin();

            RoundSummaryScreen.Draw(spriteBatch, RoundSummaryScreen.Scale);
            DrawStringOutlined(Fonts["menuSpriteFont36"], "Points collected: " + LastMinuteGame.Players[0].Points.ToString(), ScreenAlignment.LeftTop, new Vector2(96, screenHeight * 0.3f), TextAlignment.Left, Color.White, 5f);

            DrawStringOutlined(Fonts["menuSpriteFont36"], "Points collected: " + LastMinuteGame.Players[1].Points.ToString(), ScreenAlignment.CenterTop, new Vector2(96, screenHeight * 0.3f), TextAlignment.Left, Color.White, 5f);

            //Total food preserved
            DrawStringOutlined(Fonts["menuSpriteFont36"], "Total food preserved: " + LastMinuteGame.GameLogic.StateGame.TotalSavedPl1, ScreenAlignment.LeftTop, new Vector2(96, screenHeight * 0.4f), TextAlignment.Left, Color.White, 5f);
            DrawStringOutlined(Fonts["menuSpriteFont36"], "Total food preserved: " + LastMinuteGame.GameLogic.StateGame.TotalSavedPl2, ScreenAlignment.CenterTop, new Vector2(96, screenHeight * 0.4f), TextAlignment.Left, Color.White, 5f);

            //Total food collected
            DrawStringOutlined(Fonts["menuSpriteFont36"], "Total food collected: " + LastMinuteGame.GameLogic.StateGame.TotalStealedPl1, ScreenAlignment.LeftTop, new Vector2(96, screenHeight * 0.5f), TextAlignment.Left, Color.White, 5f);
            DrawStringOutlined(Fonts["menuSpriteFont36"], "Total food collected: " + LastMinuteGame.GameLogic.StateGame.TotalStealedPl2, ScreenAlignment.CenterTop, new Vector2(96, screenHeight * 0.5f), TextAlignment.Left, Color.White, 5f);

            //Total traps defused
            DrawStringOutlined(Fonts["menuSpriteFont36"], "Total traps defused: " + LastMinuteGame.GameLogic.StateGame.TotalTrapsDefusedPl1, ScreenAlignment.LeftTop, new Vector2(96, screenHeight * 0.6f), TextAlignment.Left, Color.White, 5f);
            DrawStringOutlined(Fonts["menuSpriteFont36"], "Total traps defused: " + LastMinuteGame.GameLogic.StateGame.TotalTrapsDefusedPl2, ScreenAlignment.CenterTop, new Vector2(96, screenHeight * 0.6f), TextAlignment.Left, Color.White, 5f);

            //Comparizon
            if (LastMinuteGame.Players[0].Points == LastMinuteGame.Players[1].Points)
            {
                // The winner is decided by Points alone; equal points give a draw, and the other
                // totals only appear as listed numbers.
                resultText = "IT'S A DRAW!";
            }
            else if (LastMinuteGame.Players[0].Points > LastMinuteGame.Players[1].Points)
            {
                resultText = "PLAYER ONE WON!";
            }
            else
            {
                resultText = "PLAYER TWO WON!";
            }

            // The result line is centred 108 pixels above the bottom centre. resultText keeps the
            // last result between calls.
            DrawStringOutlined(Fonts["menuSpriteFont36"], resultText, ScreenAlignment.CenterBottom, Vector2.UnitY * -108f, TextAlignment.Center, Color.White, 5f);

            this.spriteBatch.End();
        }
    }
}
