/*
 * Counts down to block reuse of an action until a set number of seconds has passed. StartTimer
 * sets CanUse to false and starts the countdown, and each Update subtracts the frame time. Once
 * the value drops below zero, CooldownElapsed fires with Data, then the timer stops and rewinds to
 * CooldownTime. The class subscribes itself to that event, so CanUse returns to true alongside any
 * outside subscribers.
 */
using System;
using Microsoft.Xna.Framework;

namespace LastMinuteGame.Core
{
    public class Cooldown
    {
        public float TimerValue;
        public bool IsTimerRunning;
        public bool CanUse { get; private set; }
        public float CooldownTime { get; private set; }
        public bool IsGameplay { get; }
        public object Data { get; set; } // a data container that you can associate with this cooldown

        /// <summary>
        /// Event triggered when the cooldown timer reaches 0.
        /// Can subscribe to it from outside this class.
        /// </summary>
        public event CooldownEventHandler CooldownElapsed;
        
        public Cooldown(float cooldownTime, bool isGameplay = false)
        {
            CooldownTime = cooldownTime;
            IsTimerRunning = false;
            TimerValue = cooldownTime;
            CanUse = true;
            IsGameplay = isGameplay;
            Data = null;

            // This handler is added first in the invocation list, so CanUse is already true when
            // later subscribers run.
            CooldownElapsed += Cooldown_Elapsed;
        }

        private void Cooldown_Elapsed(object sender, CooldownEventArgs e)
        {
            CanUse = true;
        }

        /// <summary>
        /// Manually set the internal timer. The cooldown needs to be
        /// updated. After the set time passes, a cooldown event will
        /// be triggered.
        /// <param name="time">The time to set the timer to.</param>
        /// </summary>
        public void SetTime(float time)
        {
            TimerValue = time;
        }

        /// <summary>
        /// Does not rewind TimerValue, so restarting after StopTimer continues from the time that
        /// was left.
        /// </summary>
        public void StartTimer()
        {
            IsTimerRunning = true;
            CanUse = false;
        }

        public void StopTimer()
        {
            IsTimerRunning = false;
        }

        /// <summary>
        /// Does not stop a running timer; it only rewinds the value and allows use again.
        /// </summary>
        public void ResetTimer()
        {
            CanUse = true;
            TimerValue = CooldownTime;
        }

        public void Update(GameTime gameTime, bool gamePaused = false)
        {
            // Gameplay timers freeze while the game is paused, and all other timers keep counting.
            if (IsGameplay & gamePaused)
                return;

            if (IsTimerRunning)
            {
                // Example: with a CooldownTime of 0.5 at 60 frames per second, about 31 updates
                // pass before TimerValue goes below zero. A value of exactly zero does not fire
                // the event.
                TimerValue -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                if (TimerValue < 0)
                {
                    if (CooldownElapsed != null)
                        CooldownElapsed(this, new CooldownEventArgs(Data));

                    // ResetTimer runs after the event and restores TimerValue, so any SetTime call
                    // made by a subscriber is overwritten. The timer is also left stopped, so
                    // StartTimer must be called again.
                    this.StopTimer();
                    this.ResetTimer();
                }
            }
        }
    }

    /// <summary>
    /// Used to pass some generic data along when the cooldown event elapses.
    /// It packages any object you like, and sends it along to the subscribers
    /// of the cooldown event.
    /// </summary>
    public class CooldownEventArgs : EventArgs
    {
        public object Data { get; }

        public CooldownEventArgs(object arg)
        {
            this.Data = arg;
        }
    }
}
