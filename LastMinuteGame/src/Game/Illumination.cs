/*
 * Animates a highlight colour between a neutral, a negative and a positive colour. While
 * TimeForChange is above zero, Update swings the colour between the positive and negative colours,
 * passing through neutral each time. When that time runs out, the colour heads through neutral
 * toward the final colour chosen by IsFinalColorPositiveColor. From then on, or from the start
 * when TimeForChange is 0, it pulses between neutral and whichever colour it last aimed at.
 * Callers read Color after each Update.
 */
using Microsoft.Xna.Framework;
using System;

namespace LastMinuteGame.Game
{
    public class Illumination
    {
        /// <summary>
        /// The two ToNeutralThen states aim at the neutral colour and record which colour comes
        /// next.
        /// </summary>
        public enum ChangeState { ToNegativeColor, ToPositiveColor, ToNeutralThenNegative, ToNeutralThenPositive }
        System.Random rand;
        /// <summary>
        /// Remaining change phase in milliseconds; 0 or less selects pulsing.
        /// </summary>
        public int TimeForChange { get; set; }
        public bool IsFinalColorPositiveColor { get; set; }
        public Color NeutralColor { get; set; }
        public Color NegativeColor { get; set; }
        public Color PositiveColor { get; set; }
        public Color Color { get; set; }
        public ChangeState State { get; set; }
        public Illumination(bool isFinalColorPositiveColor, int timeForChange = 0, Color? actualColor = null, Color? negativeColor = null, Color? positiveColor = null, Color? neutralColor = null)
        {
            rand = new System.Random();
            TimeForChange = timeForChange;
            IsFinalColorPositiveColor = isFinalColorPositiveColor;
            Color = actualColor ?? Color.White;
            NegativeColor = negativeColor ?? Color.Red;
            PositiveColor = positiveColor ?? Color.Lime;
            NeutralColor = neutralColor ?? Color.White;

            // Next(2) yields 0 or 1, so the first target is the negative or the positive colour at
            // random.
            State = (ChangeState)rand.Next(2);
        }

        public void Update(GameTime gameTime)
        {
            if (TimeForChange > 0)
            {
                ChangeIlluminationColor(gameTime);
            }
            else
            {
                PulseIllumination(gameTime);
            }
        }

        private void ChangeColor(GameTime gameTime)
        {
            // Each channel moves by a fixed step of elapsed ms / 500 toward its target, so a full
            // 0-to-1 channel change takes about 500 ms. At 16 ms per frame the step is 0.032.
            float speed = (float)gameTime.ElapsedGameTime.TotalMilliseconds / 500f;
            Vector3 colorOrigin = Color.ToVector3();
            Vector3 colorTarget;
            if (State == ChangeState.ToNegativeColor)
            {
                colorTarget = NegativeColor.ToVector3();
            }
            else if (State == ChangeState.ToPositiveColor)
            {
                colorTarget = PositiveColor.ToVector3();
            }
            else
            {
                colorTarget = NeutralColor.ToVector3();
            }

            if (colorOrigin.X != colorTarget.X)
            {
                colorOrigin.X += colorOrigin.X < colorTarget.X ? speed : -speed;
            }
            if (colorOrigin.Y != colorTarget.Y)
            {
                colorOrigin.Y += colorOrigin.Y < colorTarget.Y ? speed : -speed;
            }
            if (colorOrigin.Z != colorTarget.Z)
            {
                colorOrigin.Z += colorOrigin.Z < colorTarget.Z ? speed : -speed;
            }
            // The state switches that follow compare this packed Color with the target colours.
            Color = new Color(colorOrigin);
        }

        private void ChangeIlluminationColor(GameTime gameTime)
        {
            ChangeColor(gameTime);
            // Reaching one end colour turns the swing toward the other, by way of neutral.
            if (Color == PositiveColor)
            {
                State = ChangeState.ToNeutralThenNegative;
            }
            else if (Color == NegativeColor)
            {
                State = ChangeState.ToNeutralThenPositive;
            }
            else if (Color == NeutralColor)
            {
                if (State == ChangeState.ToNeutralThenPositive)
                {
                    State = ChangeState.ToPositiveColor;
                }
                else if (State == ChangeState.ToNeutralThenNegative)
                {
                    State = ChangeState.ToNegativeColor;
                }
            }
            // Elapsed time is truncated to whole milliseconds.
            TimeForChange -= (int)gameTime.ElapsedGameTime.TotalMilliseconds;
            // From this frame on the target is the final colour, reached through neutral, and
            // Update switches to PulseIllumination.
            if (TimeForChange <= 0)
            {
                if (IsFinalColorPositiveColor)
                {
                    State = ChangeState.ToNeutralThenPositive;
                }
                else
                {
                    State = ChangeState.ToNeutralThenNegative;
                }
            }
        }

        private void PulseIllumination(GameTime gameTime)
        {
            ChangeColor(gameTime);
            // Reaching an end colour sends it back to neutral and then to the same colour again,
            // so it pulses around one colour.
            if (Color == PositiveColor)
            {
                State = ChangeState.ToNeutralThenPositive;
            }
            else if (Color == NegativeColor)
            {
                State = ChangeState.ToNeutralThenNegative;
            }
            else if (Color == NeutralColor)
            {
                if (State == ChangeState.ToNeutralThenPositive)
                {
                    State = ChangeState.ToPositiveColor;
                }
                else if (State == ChangeState.ToNeutralThenNegative)
                {
                    State = ChangeState.ToNegativeColor;
                }
            }
        }
    }
}
