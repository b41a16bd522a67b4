/*
 * Runs a timed button-prompt challenge for one player. Each running frame, Update advances the
 * per-prompt timer, animates a colour flash on a set of point lights, shows a randomly chosen
 * prompt with score text and a progress bar, and reads the player's presses. Correct presses raise
 * Level and Score, while wrong presses and timeouts lower them, and a higher Level shortens the
 * time allowed per prompt. Start must be called before the first running Update, because Run uses
 * the timer that Start creates. EndMinigame restores the lights, clears the player's UI slots and
 * raises GameEnded with the player.
 */
using LastMinuteGame.Core;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LastMinuteGame.Game
{
    public class ButtonsMinigame
    {
        /// <summary>
        /// Default means no flash; the other two values start a short flash toward red or lime.
        /// </summary>
        public enum LightsStateEnum { Default, ToRed, ToGreen }
        /// <summary>
        /// Lower bound, in milliseconds, that the constructor applies to
        /// MinimumTimeToPressTheButton.
        /// </summary>
        const int hardcodedMinimumTimeToPressTheButtonXD = 300;
        protected LightsStateEnum lightsState;
        System.Random random;
        bool WaitingForButton;
        int level;
        /// <summary>
        /// Highest Score reached so far; a wrong press may not push Score below its negative.
        /// </summary>
        int apogeeOfScore;
        /// <summary>
        /// Highest Level reached so far, starting at 1; it scales the timeout penalty in Start.
        /// </summary>
        int apogeeOfLevel;
        /// <summary>
        /// Time allowed for the current prompt, in seconds, as returned by CalculateTimeForButton.
        /// </summary>
        float currentButtonTime;
        Cooldown timer;
        Cooldown lightsTimer;
        List<PointLight> lights;
        /// <summary>
        /// Colours the lights had when the latest flash began, used both to blend toward the flash
        /// colour and to restore the lights afterwards.
        /// </summary>
        Dictionary<PointLight, Color> lightsOriginalColor;
        public Player Player;
        public int Score;
        bool isCooking = false;
        public XACTSoundControler soundControler;
        public LightsStateEnum LightsState
        {
            get
            {
                return lightsState;
            }
            protected set
            {
                // Only a real change restarts the flash; setting the same state again leaves the
                // running flash alone.
                if (lightsState != value)
                {
                    lightsState = value;
                    PrepareToChangeLights();
                }
            }
        }
        public string CurrentButtonToPress { get; set; }
        public int Level
        {
            get
            {
                return level;
            }
            set
            {
                if (level != value)
                {
                    // Negative values are stored as 0, so a miss at Level 0 leaves Level at 0.
                    level = value >= 0 ? value : 0;
                }
            }
        }
        public int InitialTime { get; set; }
        public int DifficultyFactor { get; set; }
        public int MinimumTimeToPressTheButton { get; set; }
        public MGState State { get; protected set; }
        public string InformationGeneral { get; set; }
        public string InformationScorePrefix { get; set; }
        public string InformationScoreSuffix { get; set; }
        public string InformationScore { get { return InformationScorePrefix + Score + InformationScoreSuffix; } }
        public string InformationNextButton { get { return "Press   "; } }
        public string InformationExitButton { get { return "To finish press   "; } }
        public List<string> OperatingButtons { get; set; }
        public string ExitButton { get; set; }
        public event PlayerEventHandler GameEnded;
        /// <summary>
        /// Optional callback run at the start of every Update, whatever the State.
        /// </summary>
        public System.Action LogicInjection { get; set; }
        public LastMinuteGame LastMinuteGame { get; set; }

        public ButtonsMinigame(LastMinuteGame game, Player player, List<string> operatingButtons = null, string exitButton = null, string informationScorePrefix = null, string informationScoreSuffix = null, string informationGeneral = null, int difficultyFactor = 300, int initialTime = 5000, int minimumTimeToPressTheButton = 300, bool Cooking = false)
        {
            // lightsState already holds Default here, so the setter does not call
            // PrepareToChangeLights, which needs lights before that field is assigned below.
            LightsState = LightsStateEnum.Default;
            LastMinuteGame = game;
            LastMinuteGame.Minigames.Add(this);
            soundControler = new XACTSoundControler(game,game.SoundCooldown);
            random = new System.Random();
            Player = player;
            Score = 0;
            Level = 0;
            apogeeOfScore = 0;
            apogeeOfLevel = 1;
            OperatingButtons = operatingButtons ?? new List<string>() { "B", "X", "Y" };
            ExitButton = exitButton ?? "Use";
            InformationGeneral = informationGeneral;
            InformationScorePrefix = informationScorePrefix ?? "Score: ";
            InformationScoreSuffix = informationScoreSuffix;
            State = MGState.BeforeStarted;
            DifficultyFactor = difficultyFactor;
            // Both times are in milliseconds. The minimum is raised to at least 300 and the
            // initial time to at least the minimum, so arguments of 100 and 200 give 300 and 300.
            MinimumTimeToPressTheButton = minimumTimeToPressTheButton > hardcodedMinimumTimeToPressTheButtonXD ? minimumTimeToPressTheButton : hardcodedMinimumTimeToPressTheButtonXD;
            InitialTime = initialTime > MinimumTimeToPressTheButton ? initialTime : MinimumTimeToPressTheButton;
            LogicInjection = null;
            isCooking = Cooking;
            if(isCooking)
                soundControler.ChooseSound("Stove_amb");
            // By day the player's own lights flash, and at night the other player's set is used.
            // In any other game state, lights stays null.
            if (LastMinuteGame.GameLogic.State == GameState.PlayingDay)
            {
                lights = Player.PlayerIndex == PlayerIndex.One ? LastMinuteGame.Lights.PointLights1 : LastMinuteGame.Lights.PointLights2;
            }
            else if (LastMinuteGame.GameLogic.State == GameState.PlayingNight)
            {
                lights = Player.PlayerIndex == PlayerIndex.One ? LastMinuteGame.Lights.PointLights2 : LastMinuteGame.Lights.PointLights1;
            }

        }

        protected virtual void OnGameEnded(Player p)
        {
            GameEnded?.Invoke(this, p);
        }

        public void Update(GameTime gameTime)
        {
            LogicInjection?.Invoke();
            // Only a running minigame advances. The timer is updated before Run, so a timeout
            // handled this frame lets Run pick the next prompt at once.
            if (State == MGState.Running)
            {
                timer?.Update(gameTime);
                ChangeLights(gameTime);
                Run();
                HandleInput();
            }
        }

        public void HandleInput()
        {
            // The exit press ends the minigame but does not return, so an operating button pressed
            // in the same frame is still scored.
            if (LastMinuteGame.Input.GetButtonPressedOnce(Player.PlayerIndex, ExitButton))
            {
                EndMinigame();
            }
            foreach (string button in OperatingButtons)
            {
                // Only the first pressed operating button in a frame counts, because the branch
                // returns after handling it.
                if (LastMinuteGame.Input.GetButtonPressedOnce(Player.PlayerIndex, button))
                {
                    LastMinuteGame.UiManager.ShowPressedButton(Player.PlayerIndex, button);
                    if (button == CurrentButtonToPress)
                    {
                        LightsState = LightsStateEnum.ToGreen;
                        // Level rises before the score is added, so the reward uses the new level:
                        // at Level 2 a hit makes Level 3 and adds 30.
                        Level++;
                        XACTSoundControler.SoundBank.PlayCue("Minigame_ok");
                        Score += CalculateScoreForLevel();
                        if (Score > apogeeOfScore)
                        {
                            apogeeOfScore = Score;
                        }
                        if (Level > apogeeOfLevel)
                        {
                            apogeeOfLevel = Level;
                        }
                    }
                    else
                    {
                        LightsState = LightsStateEnum.ToRed;
                        XACTSoundControler.SoundBank.PlayCue("Minigame_fail");
                        // The penalty is twice the reward at the current level, and it is skipped
                        // if it would drop Score below minus the best score. For example, Level 3,
                        // Score 40 and best 60 give 40 - 60 = -20, which is allowed.
                        int newscore = Score - 2 * CalculateScoreForLevel();
                        if (newscore >= -apogeeOfScore)
                        {
                            Score = newscore;
                        }
                        // Level falls after the penalty is computed, and its setter floors it at
                        // 0.
                        Level--;
                        
                    }
                    // Clearing the flag makes the next Run pick a new prompt and restart the
                    // timer.
                    WaitingForButton = false;
                    return;
                }
            }
        }

        public void Start()
        {
            State = MGState.Running;
            currentButtonTime = CalculateTimeForButton();
            // The timer takes seconds, matching CalculateTimeForButton.
            timer = new Cooldown(currentButtonTime, false);
            // A timeout counts as a miss: the flash turns red and Score loses Score /
            // (apogeeOfLevel / 2). With a best level of 4 the score is halved. With the initial
            // best level of 1 the divisor is 0.5, so a Score of 30 becomes 30 - 60 = -30. A
            // negative Score loses nothing, so a timeout never raises it.
            timer.CooldownElapsed += (sender, args) =>
            {
                LightsState = LightsStateEnum.ToRed;
                XACTSoundControler.SoundBank.PlayCue("Minigame_fail");
                WaitingForButton = false;
                Score -= (int)(Math.Max(Score, 0) / (apogeeOfLevel / 2f));
                Level--;
            };
            timer.StartTimer();
        }

        public void Pause()
        {
            State = MGState.Paused;
            // Stopping the timer keeps a paused prompt from timing out, and Update does nothing
            // while the state is not Running.
            timer?.StopTimer();
        }

        public void Reset()
        {
            // EndMinigame runs first, so GameEnded is raised with the current score before that
            // score is cleared.
            EndMinigame();
            WaitingForButton = false;
            Score = 0;
            // Writes the field directly rather than going through the Level property.
            level = 0;
            apogeeOfScore = 0;
            apogeeOfLevel = 1;
            State = MGState.BeforeStarted;
        }

        protected void Run()
        {
            // While cooking, the stove sound is asked to play on every running frame.
            if(isCooking)
                soundControler.Play();
            // PlayerIndex One and Two map to UI slots 0 and 1.
            int index = (int)Player.PlayerIndex;
            // A new prompt is set up only after the previous one was answered or timed out.
            if (!WaitingForButton)
            {
                WaitingForButton = true;
                CurrentButtonToPress = OperatingButtons[random.Next(OperatingButtons.Count)];
                currentButtonTime = CalculateTimeForButton();
                // timer is non-null here: Run is only reached while Running, and Start creates the
                // timer when it sets that state.
                timer?.ResetTimer();
                // The prompt time is recomputed from the current Level, so hits shorten the next
                // window and misses lengthen it.
                timer.SetTime(currentButtonTime);
                timer.StartTimer();
                // The player's text list is rebuilt from scratch: the prompt line first, then the
                // optional general text, score and exit hint.
                LastMinuteGame.UiManager.PlayerTexts[index] = new List<string>();
                LastMinuteGame.UiManager.PlayerTexts[index].Add(InformationNextButton);
                if (!String.IsNullOrEmpty(InformationGeneral))
                    LastMinuteGame.UiManager.PlayerTexts[index].Add(InformationGeneral);
                if (!String.IsNullOrEmpty(InformationScorePrefix) || !String.IsNullOrEmpty(InformationScoreSuffix))
                    LastMinuteGame.UiManager.PlayerTexts[index].Add(InformationScore);
                if (!String.IsNullOrEmpty(ExitButton))
                    LastMinuteGame.UiManager.PlayerTexts[index].Add(InformationExitButton);
            }
            // The progress bar shows the timer's current value as a fraction of the window for
            // this prompt.
            LastMinuteGame.UiManager.PlayerMinigameProgressBars[index] = timer?.TimerValue / currentButtonTime;
        }

        public void EndMinigame()
        {
            // Restores the lights even when LightsState is already Default, in which case the
            // setter below does nothing.
            ResetLights();
            LightsState = LightsStateEnum.Default;
            if(isCooking)
                soundControler.StopPlaying();
            State = MGState.Ended;
            int index = (int)Player.PlayerIndex;
            LastMinuteGame.UiManager.PlayerTexts[index] = null;
            LastMinuteGame.UiManager.PlayerMinigameProgressBars[index] = null;
            // The player is back to Idle before listeners run, so a GameEnded handler sees the
            // player free.
            Player.CurrentState = Player.State.Idle;

            OnGameEnded(Player);
        }

        protected float CalculateTimeForButton()
        {
            // Time shrinks by DifficultyFactor per level, is floored at the minimum, and is then
            // converted from milliseconds to seconds. With 5000, 300 and 300, Level 5 gives 3.5 s,
            // and Level 16 gives 200, which is raised to 0.3 s.
            float calculatedTime = InitialTime - Level * DifficultyFactor;
            if (calculatedTime < MinimumTimeToPressTheButton)
            {
                calculatedTime = MinimumTimeToPressTheButton;
            }
            return (calculatedTime / 1000f);
        }

        protected int CalculateScoreForLevel()
        {
            // The reward grows linearly at 10 points per level.
            return Level * 10;
        }

        /// <summary>
        /// Undoes any flash in progress and records the lights' current colours as originals. For a
        /// non-Default state it then starts a timer of pi/10 seconds whose end restores the colours
        /// and returns to Default.
        /// </summary>
        protected void PrepareToChangeLights()
        {
            ResetLights();
            float time = MathHelper.Pi / 10f;
            lightsOriginalColor = new Dictionary<PointLight, Color>();
            foreach (PointLight light in lights)
            {
                lightsOriginalColor[light] = light.Color;
            }

            if (LightsState == LightsStateEnum.Default)
            {
                lightsTimer = null;
            }
            else
            {
                lightsTimer = new Cooldown(time, false);
                // Setting Default from the handler calls this method again, which snapshots the
                // restored colours and drops the timer.
                lightsTimer.CooldownElapsed += (sender, args) => { ResetLights(); LightsState = LightsStateEnum.Default; };
                lightsTimer.StartTimer();
            }
        }

        protected void ChangeLights(GameTime gameTime)
        {
            if (LightsState == LightsStateEnum.Default)
                return;

            // Hits flash lime and misses flash red.
            Color newColor = LightsState == LightsStateEnum.ToGreen ? Color.Lime : Color.Red;
            if (lightsTimer != null && lightsTimer.IsTimerRunning)
            {
                float lightInterpolator = lightsTimer.TimerValue / lightsTimer.CooldownTime;
                // The factor follows a triangle over the flash: 0 at both ends and 1 at the
                // midpoint. An interpolator of 0.25 or 0.75 gives 0.5, a colour halfway between
                // the original and the flash colour. The curve is symmetric, so it does not depend
                // on which way TimerValue runs.
                float factor = (float)(-2 * Math.Abs(lightInterpolator - 0.5) + 1);
                foreach (PointLight light in lights)
                {
                    Vector3 newLightColor = newColor.ToVector3() - lightsOriginalColor[light].ToVector3();
                    newLightColor *= factor;
                    light.Color = new Color(lightsOriginalColor[light].ToVector3() + newLightColor);
                }
                // The timer advances only while it is running, and painting stops once it stops.
                lightsTimer?.Update(gameTime);
            }
        }

        /// <summary>
        /// Only lights with a recorded original are touched; before the first flash nothing is
        /// recorded, so nothing changes.
        /// </summary>
        protected void ResetLights()
        {
            if (lightsOriginalColor != null)
            {
                foreach (PointLight light in lights)
                {
                    Color originalColor;
                    if (lightsOriginalColor.TryGetValue(light, out originalColor))
                    {
                        light.Color = originalColor;
                    }
                }
            }
        }
    }
}
