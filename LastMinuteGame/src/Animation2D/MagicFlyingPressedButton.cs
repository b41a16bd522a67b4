/*
 * A button icon that flies away and fades out right after a press, as feedback that the press was
 * recognised. The constructor starts Timer; the owner updates it once per frame after drawing.
 * While the timer runs, ShowPressedButton draws the icon moved from its start position along angle
 * (radians, counter-clockwise from the screen's right, so positive angles go up) in proportion to
 * the elapsed time, and fades it out. Once the timer elapses it stops, and nothing is drawn again.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using LastMinuteGame.Core;

namespace Animation2D
{
    public class MagicFlyingPressedButton
    {
        /// <summary>
        /// Seconds the icon stays visible.
        /// </summary>
        private const float Duration = 0.5f;

        /// <summary>
        /// Pixels travelled over the whole flight.
        /// </summary>
        private const float Distance = 60f;

        private Texture2D texture;
        private Vector2 position;
        private Vector2 scale;
        private Vector2 direction;
        private SpriteBatch spriteBatch;

        public Cooldown Timer { get; private set; }

        public MagicFlyingPressedButton(Texture2D texture, Vector2 position, Vector2 scale, float angle, SpriteBatch spriteBatch)
        {
            this.texture = texture;
            this.position = position;
            this.scale = scale;
            this.spriteBatch = spriteBatch;

            // Screen Y grows downwards, so the sine is negated for the flight to go up.
            this.direction = new Vector2((float)Math.Cos(angle), -(float)Math.Sin(angle));

            this.Timer = new Cooldown(Duration);
            this.Timer.StartTimer();
        }

        /// <summary>
        /// Opens and closes its own sprite batch, so it must not be called inside another one.
        /// </summary>
        public void ShowPressedButton()
        {
            if (!Timer.IsTimerRunning)
                return;

            // 1 on the first frame, falling towards 0 as the timer runs out.
            float remaining = Timer.TimerValue / Timer.CooldownTime;

            Vector2 current = position + direction * Distance * (1f - remaining);

            spriteBatch.Begin();
            spriteBatch.Draw(texture, current, null, Color.White * remaining, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
            spriteBatch.End();
        }
    }
}
