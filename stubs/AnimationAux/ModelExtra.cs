/*
 * Stand-in replacement for AnimationAux's ModelExtra: the animation data a skinned model carries
 * in Model.Tag, written by ModelExtraWriter at build time and read back by ModelExtraReader.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Content;

namespace AnimationAux
{
    public class ModelExtra
    {
        /// <summary>
        /// Indices into model.Bones, in the order of the skinning palette (the shader's Bones).
        /// </summary>
        public List<int> Skeleton { get; set; } = new List<int>();

        /// <summary>
        /// The model's clips, sorted by name (ordinal), as AnimatedModelProcessor stores them.
        /// </summary>
        public List<AnimationClip> Clips { get; set; } = new List<AnimationClip>();
    }

    public class ModelExtraReader : ContentTypeReader<ModelExtra>
    {
        protected override ModelExtra Read(ContentReader input, ModelExtra existingInstance)
        {
            ModelExtra extra = new ModelExtra();

            int count = input.ReadInt32();
            for (int i = 0; i < count; i++)
                extra.Skeleton.Add(input.ReadInt32());

            count = input.ReadInt32();
            for (int i = 0; i < count; i++)
                extra.Clips.Add(input.ReadObject<AnimationClip>());

            return extra;
        }
    }
}
