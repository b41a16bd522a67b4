/*
 * A still 2D image placed at a fixed screen position. Draw puts the texture's centre on that
 * position at the given scale, inside a sprite batch the caller has already begun. Scale only
 * stores the scale the owner wants to draw with; Draw takes the scale it is passed.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Animation2D
{
    public class Sprite
    {
        private Texture2D texture;
        private Vector2 position;

        /// <summary>
        /// Starts at 1. UiManager sets it once and passes it back to Draw.
        /// </summary>
        public float Scale { get; set; }

        public Sprite(Texture2D texture, Vector2 position)
        {
            this.texture = texture;
            this.position = position;
            this.Scale = 1f;
        }

        /// <summary>
        /// Must be called between the caller's Begin and End.
        /// </summary>
        public void Draw(SpriteBatch spriteBatch, float scale)
        {
            Vector2 origin = new Vector2(texture.Width / 2f, texture.Height / 2f);
            spriteBatch.Draw(texture, position, null, Color.White, 0f, origin, scale, SpriteEffects.None, 0f);
        }
    }
}
