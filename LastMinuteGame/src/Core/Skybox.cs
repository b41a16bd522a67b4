/*
 * Draws a cube-mapped sky model around the camera with a single shader. The model, cube texture
 * and effect are all fixed at construction.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace LastMinuteGame.Core
{
    public class Skybox
    {
        private Model skyBox;

        private TextureCube skyBoxTexture;

        private Effect skyBoxEffect;

        private float size = 1;

        public Skybox(Model model, TextureCube texture, Effect effect)
        {
            skyBox = model;
            skyBoxTexture = texture;
            skyBoxEffect = effect;
        }

        public void Draw(Matrix view, Matrix projection)
        {
            // Keeps only the rotation part of the view matrix and drops its translation. This
            // matrix is sent as the View parameter, so the sky turns with the camera but stays
            // centered on the viewer however far the viewer moves.
            Matrix world = new Matrix(
                                   view.M11, view.M12, view.M13, 0.0f,
                                   view.M21, view.M22, view.M23, 0.0f,
                                   view.M31, view.M32, view.M33, 0.0f,
                                   0.0f, 0.0f, 0.0f, 1.0f);

            // The whole model is drawn once for each pass of the current technique. Before every
            // mesh.Draw, each part is rebound to the sky effect and given the same parameters.
            foreach (EffectPass pass in skyBoxEffect.CurrentTechnique.Passes)
            {
                foreach (ModelMesh mesh in skyBox.Meshes)
                {
                    foreach (var part in mesh.MeshParts)
                    {
                        part.Effect = skyBoxEffect;
                        part.Effect.Parameters["View"].SetValue(world);
                        part.Effect.Parameters["Projection"].SetValue(projection);
                        part.Effect.Parameters["SkyBoxTexture"].SetValue(skyBoxTexture);
                    }
                    mesh.Draw();
                }
            }
        }
    }
}
