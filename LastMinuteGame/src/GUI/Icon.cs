/*
 * One heads-up display icon with a quantity. Draw shows the active texture while Quantity is above
 * zero and the inactive one otherwise (nothing if that texture is null), centred on the given
 * position, inside a sprite batch the caller has already begun. When a font is given, Quantity is
 * written just right of the icon.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace LastMinuteGame.GUI
{
	public class Icon
	{
		private Texture2D active;
		private Texture2D inactive;

		public int Quantity { get; set; }

		public Icon(Texture2D active, Texture2D inactive)
		{
			this.active = active;
			this.inactive = inactive;
		}

		public void Draw(SpriteBatch spriteBatch, Vector2 position, float scale, SpriteFont font = null)
		{
			Texture2D texture = Quantity > 0 ? active : inactive;

			if (texture != null)
			{
				Vector2 origin = new Vector2(texture.Width / 2f, texture.Height / 2f);
				spriteBatch.Draw(texture, position, null, Color.White, 0f, origin, scale, SpriteEffects.None, 0f);
			}

			if (font != null)
			{
				// The text starts a few pixels past the icon's right edge and is centred vertically
				// on it; the active texture sets the edge, so the text stays put when the icon
				// switches or disappears.
				string text = Quantity.ToString();
				Vector2 textOrigin = new Vector2(0f, font.MeasureString(text).Y / 2f);
				Vector2 textPosition = position + new Vector2(active.Width * scale / 2f + 4f, 0f);
				spriteBatch.DrawString(font, text, textPosition, Color.White, 0f, textOrigin, 1f, SpriteEffects.None, 0f);
			}
		}
	}
}
