/*
 * Runs the game's screen and phase state machine each frame. Update dispatches on State, reads
 * both players' buttons and moves between menu, intro, pre-game, day, night, pause, round summary
 * and game over. When the RoundTime cooldown elapses it raises CooldownElapsed into OnRoundEnd,
 * which swaps music cues, prepares StateGame for the next phase and sets State. Setting State to
 * PlayingDay or PlayingNight also calls Game.Day or Game.Night, so StateGame is prepared before
 * that assignment. The timerSet flag makes each timed state load its duration once, on its first
 * frame. Pausing and quitting both need both players to agree.
 */
using System;
using System.Collections.Generic;
using LastMinuteGame.Core;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;

namespace LastMinuteGame.Game
{
    public class Logic
    {
        /// <summary>
        /// Backing field for State; the setter compares against it so that Game.Day and Game.Night
        /// run only on a real change.
        /// </summary>
        private GameState state;
        /// <summary>
        /// Phase to return to when leaving Paused. Other transitions also write it, but only the
        /// Paused case reads it.
        /// </summary>
        private GameState previousState;
        /// <summary>
        /// False until the current timed state has loaded its duration into RoundTime. Every
        /// transition that needs a fresh duration clears it.
        /// </summary>
        private bool timerSet;
        private Cooldown PressTime_pl1;
        private Cooldown PressTime_pl2;
        /// <summary>
        /// Scratch out-parameter for TryGetValue in the pause checks; it keeps no meaning between
        /// calls.
        /// </summary>
        private bool prevBtn;
        /// <summary>
        /// Current music cue. It is replaced by a new cue from the sound bank on each phase change,
        /// and Update starts it whenever it is not playing.
        /// </summary>
        private Cue roundTheme;
        /// <summary>
        /// Warning cue, started in the playing states once RoundTime.TimerValue is 10 or less.
        /// </summary>
        private Cue roundSound;

        /// <summary>
        /// Each player's pause button state from the previous check. CheckPause and CheckUnpause
        /// share it, so a held button toggles a vote only on its rising edge. A missing key, as
        /// after Clear, skips the toggle for that frame.
        /// </summary>
        private Dictionary<string, bool> prevButtonState = new Dictionary<string, bool>();

        /// <summary>
        /// Phase timer whose CooldownElapsed event is the only route into OnRoundEnd.
        /// </summary>
        public Cooldown RoundTime { get; set; }

        public bool PausePl1;

        public bool PausePl2;

        /// <summary>
        /// Per-player pause votes. They start true and are set false when a playing phase begins;
        /// play pauses when both become true and resumes when both are false again.
        /// </summary>
        public bool pausePlayerOne = true;

        public bool pausePlayerTwo = true;

        /// <summary>
        /// Per-player exit votes, toggled by ExitToMenu, so a second press withdraws a vote.
        /// </summary>
        public bool ExitPlayerOne;

        public bool ExitPlayerTwo;

        public bool ContinueRequestPlayerOne { get; set; }

        public bool ContinueRequestPlayerTwo { get; set; }

        public bool TrapsAreActiveImmediatly;

        /// <summary>
        /// Assigning PlayingDay or PlayingNight calls Game.Day or Game.Night; assigning the current
        /// value does nothing.
        /// </summary>
        public GameState State
        {
            get
            {
                return state;
            }
            set
            {
                if (state != value)
                {
                    state = value;
                    if (state == GameState.PlayingDay)
                    {
                        Game.Day();
                    }
                    else if (state == GameState.PlayingNight)
                    {
                        Game.Night();
                    }
                }
            }
        }

        public int RoundCount { get; set; }

        public int RoundLimit { get; set; }

        /// <summary>
        /// Configured phase length, passed to RoundTime.SetTime on the first frame of each day and
        /// night phase. The settings menu edits it.
        /// </summary>
        public float RoundTimer;

        public LastMinuteGame Game { get; set; }

        public Menu Menu;
        public StateOfGame StateGame;

        /// <summary>
        /// Game is assigned before Menu is built, because Menu receives Game and would otherwise
        /// get null. The RoundEnding and MenuTheme cues are loaded here, so the Menu case of Update
        /// can play music at once.
        /// </summary>
        public Logic(float roundTime, int roundLimit, LastMinuteGame game)
        {
            RoundTimer = roundTime;
            RoundLimit = roundLimit;

            RoundTime = new Cooldown(roundTime, true);

            RoundTime.CooldownElapsed += OnRoundEnd;
            RoundCount = 0;

            PressTime_pl1 = new Cooldown(.7f, false);
            PressTime_pl2 = new Cooldown(.7f, false);

            StateGame = new StateOfGame(game);

            Game = game;

            Menu = new Menu(this, Game);

            // StateGame receives the same Cooldown instance, so it sees the durations Logic sets
            // and starts.
            StateGame.AssignTimer(this.RoundTime);

            roundSound = XACTSoundControler.SoundBank.GetCue("RoundEnding");
            roundTheme = XACTSoundControler.SoundBank.GetCue("MenuTheme");
        }

        /// <summary>
        /// Advances the timed state when RoundTime elapses. Each case records previousState and
        /// clears timerSet, so the next state's first Update loads its own duration.
        /// </summary>
        private void OnRoundEnd(object sender, EventArgs e)
        {
            switch (State)
            {
                case GameState.IntroScreen:
                    previousState = State;
                    State = GameState.IntroScreen;
                    break;
                case GameState.PreGameScreen:
                    previousState = State;
                    timerSet = false;

                    // disable interaction with user (player - maze etc)
                    StateGame.NullifyBehaviors(true);

                    // initialize game parameters - maze etc
                    StateGame.Day(true, true);
                    State = GameState.PreGameScreen;
                    break;
                case GameState.PlayingDay:
                    // Both cues are stopped before a new cue replaces roundTheme; the old cue is
                    // no longer referenced afterwards.
                    roundSound.Stop(AudioStopOptions.Immediate);
                    roundTheme.Stop(AudioStopOptions.Immediate);
                    roundTheme = XACTSoundControler.SoundBank.GetCue("NightTheme");

                    previousState = State;
                    timerSet = false;

                    // disable interaction with user (player - maze etc)
                    StateGame.NullifyBehaviors(true);

                    // initialize game parameters - maze etc
                    StateGame.Night(true, true);
                    // Assigned after StateGame.Night, so the setter's Game.Night call follows it.
                    State = GameState.PlayingNight;

                    break;
                case GameState.PlayingNight:
                    roundSound.Stop(AudioStopOptions.Immediate);
                    roundTheme.Stop(AudioStopOptions.Immediate);
                    roundTheme = XACTSoundControler.SoundBank.GetCue("RoundEnd");

                    previousState = State;
                    timerSet = false;
                    State = GameState.RoundSummary;

                    // disable interaction with user (player - maze etc)
                    StateGame.NullifyBehaviors(false);

                    StateGame.RoundEnd();
                    break;
                case GameState.RoundSummary:
                    roundTheme.Stop(AudioStopOptions.Immediate);
                    // Rounds are counted here. Example: with RoundLimit 3, the third summary
                    // timeout makes RoundCount 3 and leads to GameOver; the earlier ones start a
                    // new day.
                    RoundCount++;
                    previousState = State;
                    timerSet = false;
                    if (RoundCount >= RoundLimit)
                    {
                        StateGame.Pause();
                        roundTheme = XACTSoundControler.SoundBank.GetCue("GameOver");
                        State = GameState.GameOver;
                    }
                    else
                    {
                        roundTheme = XACTSoundControler.SoundBank.GetCue("DayTheme");
                        // StateGame.Day runs before the assignment, whose setter then calls
                        // Game.Day.
                        StateGame.Day(true, true);
                        State = GameState.PlayingDay;
                    }

                    break;
                // GameOver times out into the menu with the menu theme loaded. RoundCount was
                // already reset when GameOver began.
                case GameState.GameOver:
                    roundTheme.Stop(AudioStopOptions.Immediate);
                    roundTheme = XACTSoundControler.SoundBank.GetCue("MenuTheme");

                    timerSet = false;
                    previousState = State;
                    State = GameState.Menu;
                    break;
                // Nothing happens if the timer elapses while paused.
                case GameState.Paused:
                    break;
            }
        }

        /// <summary>
        /// Edge-detects each player's pause button and toggles that player's vote, then returns
        /// true only when both votes are false. Example: while paused both votes are true; player
        /// one pressing makes theirs false, and play resumes only after player two presses too.
        /// </summary>
        private bool CheckUnpause()
        {
            bool p1_Start = this.Game.Input.GetButton(PlayerIndex.One, "Paused");
            bool p2_Start = this.Game.Input.GetButton(PlayerIndex.Two, "Paused");

            if (prevButtonState.TryGetValue("P1Pause", out prevBtn))
                if (!prevBtn & p1_Start) pausePlayerOne = !pausePlayerOne;

            if (prevButtonState.TryGetValue("P2Pause", out prevBtn))
                if (!prevBtn & p2_Start) pausePlayerTwo = !pausePlayerTwo;

            prevButtonState["P1Pause"] = p1_Start;
            prevButtonState["P2Pause"] = p2_Start;

            return !pausePlayerOne && !pausePlayerTwo;
        }

        /// <summary>
        /// Same toggle logic as CheckUnpause, but it returns true when both votes are true, so
        /// pausing needs both players to press. Both methods share prevButtonState and the votes,
        /// and Update calls only one of them per frame.
        /// </summary>
        private bool CheckPause()
        {
            bool p1_Start = this.Game.Input.GetButton(PlayerIndex.One, "Paused");
            bool p2_Start = this.Game.Input.GetButton(PlayerIndex.Two, "Paused");

            if (prevButtonState.TryGetValue("P1Pause", out prevBtn))
                if (!prevBtn & p1_Start) pausePlayerOne = !pausePlayerOne;

            if (prevButtonState.TryGetValue("P2Pause", out prevBtn))
                if (!prevBtn & p2_Start) pausePlayerTwo = !pausePlayerTwo;

            prevButtonState["P1Pause"] = p1_Start;
            prevButtonState["P2Pause"] = p2_Start;

            return pausePlayerOne && pausePlayerTwo;
        }


        /// <summary>
        /// Toggles each player's exit vote on a single press. Once both votes are set, it stops the
        /// music, disables and pauses StateGame, restores the initial pause votes, resets RoundTime
        /// and switches to Menu with the menu theme ready. Returns whether that happened.
        /// </summary>
        public bool CheckExitToMenu()
        {
            if (this.Game.Input.GetButtonPressedOnce(PlayerIndex.One, "ExitToMenu"))
                ExitPlayerOne = !ExitPlayerOne;

            if (this.Game.Input.GetButtonPressedOnce(PlayerIndex.Two, "ExitToMenu"))
                ExitPlayerTwo = !ExitPlayerTwo;

            if (ExitPlayerOne && ExitPlayerTwo)
            {
                ExitPlayerOne = false;
                ExitPlayerTwo = false;
                RoundCount = 0;

                roundSound.Stop(AudioStopOptions.Immediate);
                roundTheme.Stop(AudioStopOptions.Immediate);

                this.StateGame.NullifyBehaviors(true);
                this.StateGame.Pause();

                pausePlayerOne = true;
                pausePlayerTwo = true;

                timerSet = false;
                this.RoundTime.ResetTimer();
                roundTheme = XACTSoundControler.SoundBank.GetCue("MenuTheme");
                State = GameState.Menu;
                return true;
            }

            return false;
        }

        /// <summary>
        /// True when either player presses Paused this frame. The request flags are cleared at
        /// once, so they never carry over.
        /// </summary>
        public bool CheckAnyContinue()
        {
            ContinueRequestPlayerOne = this.Game.Input.GetButtonPressedOnce(PlayerIndex.One, "Paused");
            ContinueRequestPlayerTwo = this.Game.Input.GetButtonPressedOnce(PlayerIndex.Two, "Paused");

            if (ContinueRequestPlayerOne || ContinueRequestPlayerTwo)
            {
                ContinueRequestPlayerOne = false;
                ContinueRequestPlayerTwo = false;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Latches each player's press across frames, so players may press at different times.
        /// Returns true once both have pressed, and clears both latches.
        /// </summary>
        public bool CheckBothContinue()
        {
            if (this.Game.Input.GetButtonPressedOnce(PlayerIndex.One, "Paused"))
                ContinueRequestPlayerOne = true;

            if (this.Game.Input.GetButtonPressedOnce(PlayerIndex.Two, "Paused"))
                ContinueRequestPlayerTwo = true;

            if (ContinueRequestPlayerOne && ContinueRequestPlayerTwo)
            {
                ContinueRequestPlayerOne = false;
                ContinueRequestPlayerTwo = false;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Per-frame driver. RoundTime keeps counting except in Paused, and then the current
        /// state's case handles input, timers and music.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            RoundTime.Update(gameTime, State == GameState.Paused);
            PressTime_pl1.Update(gameTime, false);
            PressTime_pl2.Update(gameTime, false);
            switch (State)
            {
                case GameState.Menu:
                    Menu.MenuInterface(gameTime);
                    // Starting the cue only when it is not playing restarts it after it ends
                    // without restarting it every frame.
                    if (!roundTheme.IsPlaying)
                        roundTheme.Play();
                    break;
                case GameState.IntroScreen:
                    if (CheckAnyContinue())
                    {
                        roundTheme.Stop(AudioStopOptions.Immediate);
                        State = GameState.PreGameScreen;
                        previousState = GameState.IntroScreen;
                        // Clearing forgets old pause presses, so a button held since this screen
                        // cannot toggle a vote on the first check of play.
                        prevButtonState.Clear();
                    }
                    break;
                case GameState.PreGameScreen:
                    if (CheckBothContinue())
                    {
                        // The day cue is loaded here; the PlayingDay case starts it on its first
                        // frame.
                        roundTheme = XACTSoundControler.SoundBank.GetCue("DayTheme");

                        pausePlayerOne = false;
                        pausePlayerTwo = false;
                        StateGame.Day(true, false);
                        State = GameState.PlayingDay;
                        previousState = GameState.PreGameScreen;
                    }
                    break;
                case GameState.Paused:
                    // On resume, StateGame.Day or StateGame.Night is called with different flags
                    // than at a phase start, and then State returns to the phase recorded when
                    // pausing.
                    if (CheckUnpause())
                    {
                        if (previousState == GameState.PlayingDay)
                        {
                            StateGame.Day(false, true);
                        }
                        else if (previousState == GameState.PlayingNight)
                        {
                            StateGame.Night(false, true);
                        }
                        State = previousState;
                        previousState = GameState.Paused;
                    }
                    // Both players can also quit to the menu from the pause screen.
                    if (CheckExitToMenu())
                    {
                        previousState = GameState.Paused;
                    }
                    // Pausing any cue that is playing on each frame keeps the music silent while
                    // paused.
                    if (roundSound.IsPlaying)
                    {
                        roundSound.Pause();
                    }
                    if (roundTheme.IsPlaying)
                    {
                        roundTheme.Pause();
                    }
                    break;
                case GameState.PlayingDay:
                    // First frame of the phase: clears both pause votes and loads the configured
                    // RoundTimer into RoundTime.
                    if (!timerSet)
                    {
                        pausePlayerOne = false;
                        pausePlayerTwo = false;
                        timerSet = true;
                        RoundTime.SetTime(RoundTimer);
                    }

                    if (CheckPause())
                    {
                        State = GameState.Paused;
                        previousState = GameState.PlayingDay;

                        StateGame.Pause();

                    }

                    if (RoundTime.CanUse)
                        RoundTime.StartTimer();

                    // Cues paused with the game still count as playing, so they are resumed
                    // first.
                    if (roundTheme.IsPaused)
                        roundTheme.Resume();
                    if (!roundTheme.IsPlaying)
                        roundTheme.Play();

                    // Once TimerValue is 10 or less, the warning cue plays and is started again if
                    // it finishes before the phase ends.
                    if (roundSound.IsPaused)
                        roundSound.Resume();
                    if (RoundTime.TimerValue <= 10 && !roundSound.IsPlaying)
                        roundSound.Play();
                    break;
                case GameState.PlayingNight:
                    // Mirrors PlayingDay. OnRoundEnd already loaded the night cue and called
                    // StateGame.Night.
                    if (!timerSet)
                    {
                        pausePlayerOne = false;
                        pausePlayerTwo = false;
                        timerSet = true;
                        RoundTime.SetTime(RoundTimer);
                    }

                    if (CheckPause())
                    {
                        State = GameState.Paused;
                        previousState = GameState.PlayingNight;

                        StateGame.Pause();
                    }

                    if (RoundTime.CanUse)
                        RoundTime.StartTimer();

                    if (roundTheme.IsPaused)
                        roundTheme.Resume();
                    if (!roundTheme.IsPlaying)
                        roundTheme.Play();

                    if (roundSound.IsPaused)
                        roundSound.Resume();
                    if (RoundTime.TimerValue <= 10 && !roundSound.IsPlaying)
                        roundSound.Play();
                    break;
                case GameState.RoundSummary:
                    // The summary lasts a fixed 10 instead of RoundTimer, and the RoundEnd cue
                    // loaded by OnRoundEnd is started once here.
                    if (!timerSet)
                    {
                        timerSet = true;
                        RoundTime.SetTime(10);
                        roundTheme.Play();
                    }
                    if (RoundTime.CanUse)
                        RoundTime.StartTimer();

                    break;
                case GameState.GameOver:
                    // Resets RoundCount so the next game starts from zero, and shows the game over
                    // screen for 15 before OnRoundEnd returns to Menu.
                    if (!timerSet)
                    {
                        RoundCount = 0;
                        timerSet = true;
                        RoundTime.SetTime(15);
                    }
                    RoundTime.StartTimer();
                    if (!roundTheme.IsPlaying)
                        roundTheme.Play();

                    break;
            }

        }
    }
}
