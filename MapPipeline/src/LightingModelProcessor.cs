/*
 * Model processor that builds every material with the game's lighting effect (lightingShader.fx
 * in the content root) instead of BasicEffect, keeping the material's texture as "Texture".
 */
namespace MapPipeline
{
    using Microsoft.Xna.Framework.Content.Pipeline;
    using Microsoft.Xna.Framework.Content.Pipeline.Graphics;
    using Microsoft.Xna.Framework.Content.Pipeline.Processors;

    [ContentProcessor(DisplayName = "Lighting Model Processor")]
    public class LightingModelProcessor : ModelProcessor
    {
        protected override MaterialContent ConvertMaterial(MaterialContent material, ContentProcessorContext context)
        {
            // The builder runs in the content root (the .mgcb folder), so the path is relative to it.
            var lightingMaterial = new EffectMaterialContent();
            lightingMaterial.Effect = new ExternalReference<EffectContent>("lightingShader.fx");
            if (material.Textures.TryGetValue("Texture", out var texture))
                lightingMaterial.Textures.Add("Texture", texture);

            return base.ConvertMaterial(lightingMaterial, context);
        }
    }
}
