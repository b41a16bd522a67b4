/*
 * The player-facing jobs driven as a player drives them: keys held through Keyboard.GetState and
 * the game's own Update, from the menu through play, pause and rounds to game over.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using LastMinuteGame.Core;
using LastMinuteGame.Game;
using LastMinuteGame.Game.Behaviour;
using LastMinuteGame.Physics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace LastMinuteGame.Tests
{
    /// <summary>
    /// Same collection and game as GameTests, so most tests first go back to the menu through
    /// ToMenu or StartDay instead of relying on the state an earlier test left.
    /// </summary>
    [Collection("game")]
    public class JobTests
    {
        /// <summary>Longer than the menu's 0.3 s input delay, so each menu step is read.</summary>
        const double MenuStep = 0.35;
        /// <summary>
        /// One frame at 60 Hz, enough for screens that read input on every update.
        /// </summary>
        const double Frame = 1 / 60.0;

        readonly GameFixture fixture;
        TestGame Game => fixture.Game;
        Logic Logic => Game.GameLogic;

        public JobTests(GameFixture fixture) => this.fixture = fixture;

        /// <summary>
        /// Reads a private instance field by reflection. A wrong name makes GetField return null
        /// and the call throw a NullReferenceException.
        /// </summary>
        static T Field<T>(object owner, string name) =>
            (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);

        /// <summary>The program's own way back to the menu: both exit votes while paused.</summary>
        void ToMenu()
        {
            // Leftover minigames and carried items are cleared first so they do not reach the menu
            // or the next round.
            Game.Minigames.Clear();
            Game.Players.ForEach(p => p.Items.Clear());
            // Pausing needs both players' pause votes and exiting both exit votes, so all four
            // flags are set and one Step must bring the game to the menu.
            Logic.pausePlayerOne = Logic.pausePlayerTwo = true;
            Logic.State = GameState.Paused;
            Logic.ExitPlayerOne = Logic.ExitPlayerTwo = true;
            Game.Step();
            Assert.Equal(GameState.Menu, Logic.State);
            // A new Menu replaces the old one, so state such as the chosen option left by an
            // earlier test is not reused.
            Logic.Menu = new Menu(Logic, Game);
        }

        /// <summary>START GAME, past the intro, then both players ready.</summary>
        void StartDay()
        {
            ToMenu();
            // The first tap lasts MenuStep because the menu ignores input for 0.3 s; the later
            // screens take a one-frame tap. R and P act as the two players' confirm keys, and the
            // pre-game screen waits for both.
            Game.Tap(MenuStep, Keys.R);
            Game.Tap(Frame, Keys.R);
            Game.Tap(Frame, Keys.R);
            Game.Tap(Frame, Keys.P);
        }

        [Fact]
        public void MainMenuMovesTheCursorStartsTheGameAndAsksToExit()
        {
            fixture.Run(() => {
                ToMenu();
                var menu = Logic.Menu;
                // From option 0, S moves down to 1 and Up back to 0; W from 0 wraps to 2, the last
                // option, and Down from 2 wraps back to 0.
                Game.Tap(MenuStep, Keys.S);
                Assert.Equal(1, menu.GetChosenOption());
                Game.Tap(MenuStep, Keys.Up);
                Assert.Equal(0, menu.GetChosenOption());
                Game.Tap(MenuStep, Keys.W);
                Assert.Equal(2, menu.GetChosenOption());

                // Confirming option 2 is expected to call Game.Exit, which sets MonoGame's private
                // _shouldExit and _suppressDraw; clearing both keeps the shared game running and
                // drawing for the remaining tests.
                Game.Tap(MenuStep, Keys.R);
                var exit = typeof(Microsoft.Xna.Framework.Game).GetField("_shouldExit", BindingFlags.NonPublic | BindingFlags.Instance);
                var suppressDraw = typeof(Microsoft.Xna.Framework.Game).GetField("_suppressDraw", BindingFlags.NonPublic | BindingFlags.Instance);
                Assert.True((bool)exit.GetValue(Game));
                exit.SetValue(Game, false);
                suppressDraw.SetValue(Game, false);

                Game.Tap(MenuStep, Keys.Down);
                Assert.Equal(0, menu.GetChosenOption());
                // P also confirms in the menu, so START GAME opens the intro.
                Game.Tap(MenuStep, Keys.P);
                Assert.Equal(GameState.IntroScreen, Logic.State);
            });
        }

        [Fact]
        public void SettingsScreenStepsWithinBoundsSavesAndLoadsBack()
        {
            fixture.Run(() => {
                ToMenu();
                var menu = Logic.Menu;
                bool traps = Logic.TrapsAreActiveImmediatly;
                // S then R opens the settings screen from option 1.
                Game.Tap(MenuStep, Keys.S);
                Game.Tap(MenuStep, Keys.R);
                Assert.True(menu.GetSettMenu());

                // Each bound is tested from just inside it: two held MenuStep updates from 115
                // must stop on 120 and from 35 on 30, and for rounds from 9 on 10 and from 3 on 2.
                Logic.RoundTimer = 115;
                Game.Hold(MenuStep, 2, Keys.D);
                Assert.Equal(120, Logic.RoundTimer);
                Logic.RoundTimer = 35;
                Game.Hold(MenuStep, 2, Keys.A);
                Assert.Equal(30, Logic.RoundTimer);

                Game.Tap(MenuStep, Keys.S);
                Logic.RoundLimit = 9;
                Game.Hold(MenuStep, 2, Keys.Right);
                Assert.Equal(10, Logic.RoundLimit);
                Logic.RoundLimit = 3;
                Game.Hold(MenuStep, 2, Keys.Left);
                Assert.Equal(2, Logic.RoundLimit);

                // Each S moves to the next row and R acts on it: the traps flag flips, the
                // controller type becomes Ps4, and the last row closes the settings screen.
                Game.Tap(MenuStep, Keys.S);
                Game.Tap(MenuStep, Keys.R);
                Assert.Equal(!traps, Logic.TrapsAreActiveImmediatly);
                Game.Tap(MenuStep, Keys.S);
                Game.Tap(MenuStep, Keys.R);
                Assert.Equal(ControllerType.Ps4, Controller.ControllerType);
                Game.Tap(MenuStep, Keys.S);
                Game.Tap(MenuStep, Keys.R);
                Assert.False(menu.GetSettMenu());

                // Reads the four values back from the Game category under the keys the settings
                // code uses, spelling included.
                Action<float, int, bool, ControllerType> assertStored = (time, limit, instant, type) => {
                    Assert.Equal(time, Settings.Get<float>(SettingsCategory.Game, "RoundTime"));
                    Assert.Equal(limit, Settings.Get<int>(SettingsCategory.Game, "RoundLimit"));
                    Assert.Equal(instant, Settings.Get<bool>(SettingsCategory.Game, "TrapsWorkingAfterPlacingInstatly"));
                    Assert.Equal(type, Settings.Get<ControllerType>(SettingsCategory.Game, "ControllerTyp"));
                };
                assertStored(30, 2, !traps, ControllerType.Ps4);

                // Load must reread the file saved just before, so the RoundLimit of 7 set only in
                // memory gives way to the saved 2.
                Settings.Save();
                Settings.Set<int>(SettingsCategory.Game, "RoundLimit", 7);
                Settings.Load();
                assertStored(30, 2, !traps, ControllerType.Ps4);

                // A Config.ini holding nothing but an unparseable RoundLimit must load as 45, 10,
                // true and XboxOne, the same values the test sets back afterwards.
                File.WriteAllText(Settings.Path + "Config.ini", "[Game]\nRoundLimit=ten\n");
                Settings.Load();
                assertStored(45, 10, true, ControllerType.XboxOne);

                // Puts the controller type, round values and controller images back as the later
                // tests expect them.
                Controller.ControllerType = ControllerType.XboxOne;
                (Logic.RoundTimer, Logic.RoundLimit, Logic.TrapsAreActiveImmediatly) = (45, 10, true);
                Game.InitializeImages(ControllerType.XboxOne);
            });
        }

        [Fact]
        public void InputWritesDefaultBindingsAndAnswersToTheFile()
        {
            fixture.Run(() => {
                var file = Settings.Path + "Input.ini";
                // With the file deleted, constructing Input must write it again with the default
                // bindings, among them UseKB=C for player one.
                File.Delete(file);
                new Input();
                var text = File.ReadAllText(file);
                Assert.Contains("[PlayerOne]", text);
                Assert.Contains("UseKB=C", text);

                // After Use is rebound to J in the file, a new Input must answer to J and no
                // longer to C.
                File.WriteAllText(file, text.Replace("UseKB=C", "UseKB=J"));
                var input = new Input();
                try
                {
                    TestGame.HeldKeys.Add(Keys.J);
                    input.Update();
                    Assert.True(input.GetButton(PlayerIndex.One, "Use"));
                    TestGame.HeldKeys.Clear();
                    TestGame.HeldKeys.Add(Keys.C);
                    input.Update();
                    Assert.False(input.GetButton(PlayerIndex.One, "Use"));
                }
                finally
                {
                    // Keys and the original file are restored even when an assertion fails, so
                    // later Input instances read the default bindings.
                    TestGame.HeldKeys.Clear();
                    File.WriteAllText(file, text);
                }
            });
        }

        [Fact]
        public void IntroPreGameAndDayStartWithPlayersPlacedAndTimerSet()
        {
            fixture.Run(() => {
                ToMenu();
                // Checks StartDay's steps one by one: P alone leaves the intro, R alone keeps the
                // pre-game screen, and P then starts the day with players on their start points,
                // no movement locks and the round timer running from RoundTimer.
                Game.Tap(MenuStep, Keys.R);
                Assert.Equal(GameState.IntroScreen, Logic.State);
                Game.Tap(Frame, Keys.P);
                Assert.Equal(GameState.PreGameScreen, Logic.State);
                Game.Tap(Frame, Keys.R);
                Assert.Equal(GameState.PreGameScreen, Logic.State);
                Game.Tap(Frame, Keys.P);

                Assert.Equal(GameState.PlayingDay, Logic.State);
                Assert.Equal(new Vector3(80, 0, 0), Game.Players[0].Transform.Position);
                Assert.Equal(new Vector3(150, 0, 0), Game.Players[1].Transform.Position);
                Assert.All(Game.Players, p => Assert.Empty(p.MovementLockedModifiers));
                Assert.Equal(Logic.RoundTimer, Logic.RoundTime.TimerValue);
                Assert.True(Logic.RoundTime.IsTimerRunning);
            });
        }

        [Fact]
        public void CookingMinigameScoresButtonsAndHandsOverFood()
        {
            fixture.Run(() => {
                StartDay();
                var player = Game.Players[0];
                // From (3, 6), in front of the oven on (3, 7), Move with a zero vector enters its
                // trigger, and C, player one's use key, starts cooking.
                GameTests.Teleport(player, new Point(3, 6));
                player.Move(Vector3.Zero);
                Game.Tap(Frame, Keys.C);
                var cooking = Assert.Single(Game.Minigames);
                Assert.Equal(Player.State.Cooking, player.CurrentState);

                // Maps the minigame's button names to player one's keys: B to V, X to Z and Y to
                // X.
                var keys = new Dictionary<string, Keys> { { "B", Keys.V }, { "X", Keys.Z }, { "Y", Keys.X } };
                var scores = new List<int>();
                // Each round steps once so the minigame shows a button, then taps that button's
                // key or another of the three. Right, right, wrong, right must make the score
                // rise, rise, fall and stay positive.
                foreach (bool right in new[] { true, true, false, true })
                {
                    Game.Step();
                    var wanted = cooking.CurrentButtonToPress;
                    Game.Tap(Frame, keys[right ? wanted : keys.Keys.First(b => b != wanted)]);
                    scores.Add(cooking.Score);
                }
                Assert.True(scores[0] > 0 && scores[1] > scores[0] && scores[2] < scores[1] && scores[3] > 0, string.Join(",", scores));

                // A rival at the same oven neither takes it over nor, leaving, ends the cooking.
                var (rival, oven) = (Game.Players[1], (Kitchen)Game.Map.Tiles[new Point(3, 7)].Dynamic);
                GameTests.Teleport(rival, new Point(3, 6));
                rival.Move(Vector3.Zero);
                // Using the oven directly as the rival must leave the same single minigame, and
                // the rival's leaving must not stop it.
                oven.Use(rival);
                Assert.Same(cooking, Assert.Single(Game.Minigames));
                GameTests.Teleport(rival, new Point(15, 0));
                Game.Step();
                Assert.Equal(MGState.Running, cooking.State);

                // Two drawn frames must reuse the same private pixel texture in UiManager, so
                // drawing the cooking HUD does not make a new texture each frame.
                Game.DrawFrame();
                var pixel = Field<Texture2D>(Game.UiManager, "pixel");
                Game.DrawFrame();
                Assert.Same(pixel, Field<Texture2D>(Game.UiManager, "pixel"));

                // C again ends cooking: the player carries one Food worth the last score, it is
                // listed on player one's tables, it counts toward his points this turn and he is
                // idle again.
                Game.Tap(Frame, Keys.C);
                Assert.Empty(Game.Minigames);
                var food = Assert.IsType<Food>(Assert.Single(player.Items));
                Assert.Equal(scores[3], food.Value);
                Assert.Contains(food, Logic.StateGame.FoodOnTablesPl1);
                Assert.Equal(food.Value, player.PointsCollectedThisTurn);
                Assert.Equal(Player.State.Idle, player.CurrentState);
                player.Items.Clear();

                // A hit, then two timeouts: the second must not raise the negative score.
                Game.Tap(Frame, Keys.C);
                cooking = Assert.Single(Game.Minigames);
                Game.Step();
                Game.Tap(Frame, keys[cooking.CurrentButtonToPress]);
                Game.Step();
                // After the hit, 4.8 s without a press must bring the score to -10, and a further
                // 5.1 s must leave it there.
                Game.Step(4.8);
                Assert.Equal(-10, cooking.Score);
                Game.Step(5.1);
                Assert.Equal(-10, cooking.Score);
                // Ends the second cooking so no minigame is left for later tests.
                Game.Tap(Frame, Keys.C);
                player.Items.Clear();
            });
        }

        [Fact]
        public void AtNightARivalsTrapStunsAndStolenFoodMovesPointsToTheThief()
        {
            fixture.Run(() => {
                StartDay();
                var (thief, rival) = (Game.Players[0], Game.Players[1]);
                // By day the rival, facing north from (15, 0), lays a stun trap on (15, 1).
                for (int i = 0; i < 10 && rival.CurrentTrap != 0; i++)
                    Game.Tap(Frame, Keys.N);
                // N cycles the rival's trap choice, at most ten taps, until trap 0 is chosen; L
                // lays it on the faced tile.
                Game.Tap(Frame, Keys.L);
                var trap = Assert.IsType<Trap>(Game.Map.Tiles[new Point(15, 1)].Dynamic);
                Assert.IsType<StunBehaviour>(trap.Behaviour);

                // Food still carried at the kitchen door, on the map's front row, when the day ends.
                thief.Items.Push(new Food(5));
                // One update longer than RoundTimer ends the day; food still carried then must be
                // taken away, and the players change sides, the thief now starting where player
                // two started by day.
                Game.Step(Logic.RoundTimer + 1);
                Assert.Equal(GameState.PlayingNight, Logic.State);
                Assert.Empty(thief.Items);
                Assert.Equal(new Vector3(150, 0, 0), thief.Transform.Position);
                // W is held at 30 Hz, for at most 60 frames, until the thief walks into the trap
                // on (15, 1) and is stunned.
                for (int i = 0; i < 60 && thief.CurrentState != Player.State.Stunned; i++)
                    Game.Hold(1 / 30.0, 1, Keys.W);
                Assert.Equal(Player.State.Stunned, thief.CurrentState);
                var stunnedAt = thief.Transform.Position;
                // Ten more frames of W must not move a stunned player.
                Game.Hold(1 / 30.0, 10, Keys.W);
                Assert.Equal(stunnedAt, thief.Transform.Position);
                // A 4.1 s update and one frame more must release the stun and every movement lock.
                Game.Step(4.1);
                Game.Step();
                Assert.Equal(Player.State.Idle, thief.CurrentState);
                Assert.Empty(thief.MovementLockedModifiers);

                // The thief takes the rival's food from the table on (17, 4) and drops it in the bag.
                var food = new Food(20);
                Logic.StateGame.FoodOnTablesPl2.Add(food);
                Game.Map.Tiles[new Point(17, 4)].SpawnDynamic(new PickableItem(Game, new Transform(Game.Map.Tiles[new Point(17, 4)].DynamicOrigin), Game.TriggerModel, food));
                GameTests.Teleport(thief, new Point(17, 3));
                // Yaw π faces north, toward (17, 4), since 2π/3 is 60 degrees east of north in the
                // selection test; Move with zero updates the selection and C picks the food up.
                thief.Transform.Rotation = Quaternion.CreateFromYawPitchRoll(MathHelper.Pi, 0, 0);
                thief.Move(Vector3.Zero);
                Game.Tap(Frame, Keys.C);
                Assert.Same(food, Assert.Single(thief.Items));

                var (thiefPoints, rivalPoints) = (thief.PointsCollectedThisTurn, rival.PointsCollectedThisTurn);
                // (15, -1) holds a food disposer; arriving there through Move drops the stolen
                // food, moves its 20 points from rival to thief, counts one theft and takes the
                // food off the rival's table list.
                GameTests.Teleport(thief, new Point(15, -1));
                thief.Move(Vector3.Zero);
                Assert.Empty(thief.Items);
                Assert.Equal(thiefPoints + 20, thief.PointsCollectedThisTurn);
                Assert.Equal(rivalPoints - 20, rival.PointsCollectedThisTurn);
                Assert.Equal(1, thief.FoodStolenThisTurn);
                Assert.DoesNotContain(food, Logic.StateGame.FoodOnTablesPl2);
            });
        }

        [Fact]
        public void ABonusWearsOffAfterItsDurationAlsoForAPlayerImmuneToTraps()
        {
            fixture.Run(() => {
                StartDay();
                var player = Game.Players[0];
                // The immunity modifier is added first, so the test shows that being immune to
                // traps does not keep a bonus from ending.
                player.ImmuneToTrapsModifiers.Add(Guid.NewGuid(), true);
                Game.Step();
                var speed = new MaxSpeedBehaviour(Game, 2, 1.5f);
                // OnTrigger applies the speed bonus directly; one update of 2.1 s must remove its
                // max-speed modifier and drop the behaviour from Game.Behaviours.
                new Bonus(speed, Game.TriggerModel, new Transform(player.Transform.Position), Game).OnTrigger(player);
                Assert.Single(player.MaxSpeedModifiers);
                Game.Step(2.1);
                Assert.Empty(player.MaxSpeedModifiers);
                Assert.DoesNotContain(speed, Game.Behaviours);
                // Immunity is cleared for later tests.
                player.ImmuneToTrapsModifiers.Clear();
            });
        }

        [Fact]
        public void BothVotesPauseAndResumeAndBothExitVotesLeaveToTheMenu()
        {
            fixture.Run(() => {
                StartDay();
                var player = Game.Players[0];
                // R alone is one pause vote and must not pause.
                Game.Tap(Frame, Keys.R);
                Assert.Equal(GameState.PlayingDay, Logic.State);
                // Stopped, the theme starts again on the pausing frame and is playing when paused.
                var theme = Field<Cue>(Logic, "roundTheme");
                theme.Stop(AudioStopOptions.Immediate);
                // P on the next frame completes the two votes, so the R vote is expected to last
                // between frames.
                Game.Tap(Frame, Keys.P);
                Assert.Equal(GameState.Paused, Logic.State);
                Assert.True(theme.IsPaused);

                // Clearing behaviours, as leaving to the menu does, keeps the pause lock.
                var (time, position) = (Logic.RoundTime.TimerValue, player.Transform.Position);
                // The hold and the one-second Step would move the player and run the timer without
                // the pause lock; both must stay as recorded.
                Logic.StateGame.NullifyBehaviors();
                Game.Hold(Frame, 10, Keys.W);
                Game.Step(1);
                Assert.Equal(time, Logic.RoundTime.TimerValue);
                Assert.Equal(position, player.Transform.Position);

                // R and P on separate frames also resume, after which held W must move the player
                // and the timer must run down.
                Game.Tap(Frame, Keys.R);
                Game.Tap(Frame, Keys.P);
                Assert.Equal(GameState.PlayingDay, Logic.State);
                Assert.False(theme.IsPaused);
                Game.Hold(Frame, 10, Keys.W);
                Assert.True(Logic.RoundTime.TimerValue < time);
                Assert.NotEqual(position, player.Transform.Position);

                // R and P held together pause in one frame; Escape alone keeps the pause, and Back
                // then completes the exit to the menu.
                Game.Tap(Frame, Keys.R, Keys.P);
                Assert.Equal(GameState.Paused, Logic.State);
                Game.Tap(Frame, Keys.Escape);
                Assert.Equal(GameState.Paused, Logic.State);
                Game.Tap(Frame, Keys.Back);
                Assert.Equal(GameState.Menu, Logic.State);
            });
        }

        [Fact]
        public void RoundsRunDayNightSummaryThenGameOverNamesTheWinnerAndReturnsToMenu()
        {
            fixture.Run(() => {
                StartDay();
                Logic.RoundLimit = 2;
                var (one, two) = (Game.Players[0], Game.Players[1]);
                // Each Step(RoundTimer + 1) ends a day or night in one update, and Step(11)
                // outlasts the round summary; at night the players again start on each other's day
                // spots.
                Game.Step(Logic.RoundTimer + 1);
                Assert.Equal(GameState.PlayingNight, Logic.State);
                Assert.Equal(new Vector3(150, 0, 0), one.Transform.Position);
                Assert.Equal(new Vector3(80, 0, 0), two.Transform.Position);

                // Points and saved food are set just before night ends: player one's 30 must
                // become his Points, player two's -15 must leave his at 0, and the 20 on his
                // tables must count as saved.
                one.PointsCollectedThisTurn = 30;
                two.PointsCollectedThisTurn = -15;
                Logic.StateGame.FoodOnTablesPl2.Add(new Food(20));
                Game.Step(Logic.RoundTimer + 1);
                Assert.Equal(GameState.RoundSummary, Logic.State);
                Assert.Equal(30, one.Points);
                Assert.Equal(0, two.Points);
                Assert.Equal(20, Logic.StateGame.TotalSavedPl2);

                Game.Step(11);
                Assert.Equal(GameState.PlayingDay, Logic.State);
                Assert.Equal(1, Logic.RoundCount);
                // With RoundLimit 2, the second day, night and summary end the game.
                Game.Step(Logic.RoundTimer + 1);
                Game.Step(Logic.RoundTimer + 1);
                Game.Step(11);
                Assert.Equal(GameState.GameOver, Logic.State);
                // resultText is expected to be set by drawing, so a frame is drawn before it is
                // read.
                Game.DrawFrame();
                Assert.Equal("PLAYER ONE WON!", Field<string>(Game.UiManager, "resultText"));

                // 16 s on the game-over screen must reach the menu with the round count reset;
                // RoundLimit is then set back to 10 for later tests.
                Game.Step(16);
                Assert.Equal(GameState.Menu, Logic.State);
                Assert.Equal(0, Logic.RoundCount);
                Logic.RoundLimit = 10;
            });
        }

        [Fact]
        public void MenuDayAndNightEachPlayTheirOwnTheme()
        {
            fixture.Run(() => {
                // Reads Logic's private roundTheme cue, fails unless it is playing and returns its
                // name, so each stage is checked by its theme's name.
                Func<string> playing = () => {
                    var cue = Field<Cue>(Logic, "roundTheme");
                    Assert.True(cue.IsPlaying, cue.Name + " is not playing");
                    return cue.Name;
                };
                ToMenu();
                Game.Step();
                Assert.Equal("MenuTheme", playing());
                StartDay();
                Assert.Equal("DayTheme", playing());
                Game.Step(Logic.RoundTimer + 1);
                Assert.Equal("NightTheme", playing());
            });
        }
    }
}
