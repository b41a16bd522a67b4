/*
 * A textured quad covering the whole render target, used by the post-processing passes. Init
 * builds its vertex buffer once: positions in clip space from -1 to 1, texture coordinates from
 * 0 to 1 with v flipped so the top of the screen is v = 0. Render draws it with whatever effect
 * pass the caller has just applied.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace LastMinuteGame.Core.Effects
{
    public static class FullScreenQuad
    {
        private static VertexBuffer vertexBuffer;

        public static void Init(GraphicsDevice device)
        {
            // Triangle strip: top left, top right, bottom left, bottom right (clockwise front faces).
            VertexPositionTexture[] vertices =
            {
                new VertexPositionTexture(new Vector3(-1, 1, 0), new Vector2(0, 0)),
                new VertexPositionTexture(new Vector3(1, 1, 0), new Vector2(1, 0)),
                new VertexPositionTexture(new Vector3(-1, -1, 0), new Vector2(0, 1)),
                new VertexPositionTexture(new Vector3(1, -1, 0), new Vector2(1, 1))
            };
            vertexBuffer = new VertexBuffer(device, VertexPositionTexture.VertexDeclaration, vertices.Length, BufferUsage.WriteOnly);
            vertexBuffer.SetData(vertices);
        }

        public static void Render(GraphicsDevice device)
        {
            device.SetVertexBuffer(vertexBuffer);
            device.DrawPrimitives(PrimitiveType.TriangleStrip, 0, 2);
        }
    }
}
