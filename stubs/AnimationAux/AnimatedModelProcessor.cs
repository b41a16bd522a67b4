/*
 * Stand-in replacement for AnimationAux's skinned model processor. It builds a model as MonoGame's
 * ModelProcessor does (which turns the imported skin weights into BlendIndices/BlendWeight vertex
 * channels indexed by the flattened skeleton), gives every mesh the game's skinned effect and puts
 * a ModelExtra in Model.Tag: the skinning palette as model bone indices and the skeleton's clips.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content.Pipeline;
using Microsoft.Xna.Framework.Content.Pipeline.Graphics;
using Microsoft.Xna.Framework.Content.Pipeline.Processors;

namespace AnimationAux
{
    [ContentProcessor(DisplayName = "Animated Model - AnimationAux")]
    public class AnimatedModelProcessor : ModelProcessor
    {
        /// <summary>
        /// The skinned effect every material is replaced with, relative to the model file: the
        /// player models live in Content/models/players and the effect in Content.
        /// </summary>
        private static readonly string SkinnedEffect = Path.Combine("..", "..", "skinnedShader.fx");

        private ContentIdentity identity;

        public override ModelContent Process(NodeContent input, ContentProcessorContext context)
        {
            identity = input.Identity;

            BoneContent skeleton = MeshHelper.FindSkeleton(input);

            ModelContent model = base.Process(input, context);

            ModelExtra extra = new ModelExtra();

            // Palette slot i is the i-th bone of the flattened skeleton, the same numbering the
            // base processor used for the vertices' BlendIndices.
            foreach (BoneContent bone in MeshHelper.FlattenSkeleton(skeleton))
                extra.Skeleton.Add(model.Bones.First(b => b.Name == bone.Name).Index);

            // Clips are stored sorted by name (ordinal), so ClipID must list them in that order.
            foreach (AnimationContent animation in skeleton.Animations.Values.OrderBy(a => a.Name, StringComparer.Ordinal))
                extra.Clips.Add(ProcessAnimation(animation));

            model.Tag = extra;
            return model;
        }

        private static AnimationClip ProcessAnimation(AnimationContent animation)
        {
            AnimationClip clip = new AnimationClip();
            clip.Name = animation.Name;
            clip.Duration = animation.Duration.TotalSeconds;

            foreach (KeyValuePair<string, AnimationChannel> channel in animation.Channels)
            {
                AnimationClip.Bone bone = new AnimationClip.Bone();
                bone.Name = channel.Key;

                foreach (AnimationKeyframe frame in channel.Value)
                {
                    Vector3 scale, translation;
                    Quaternion rotation;
                    frame.Transform.Decompose(out scale, out rotation, out translation);

                    AnimationClip.Keyframe keyframe = new AnimationClip.Keyframe();
                    keyframe.Time = frame.Time.TotalSeconds;
                    keyframe.Rotation = rotation;
                    keyframe.Translation = translation;
                    keyframe.Scale = scale;
                    bone.Keyframes.Add(keyframe);
                }

                clip.Bones.Add(bone);
            }

            return clip;
        }

        /// <summary>
        /// Replaces every material, including a missing one, with the skinned effect, keeping its
        /// diffuse texture as the effect's "Texture".
        /// </summary>
        protected override MaterialContent ConvertMaterial(MaterialContent material, ContentProcessorContext context)
        {
            EffectMaterialContent effectMaterial = new EffectMaterialContent();
            effectMaterial.Effect = new ExternalReference<EffectContent>(SkinnedEffect, identity);

            ExternalReference<TextureContent> texture;
            if (material != null && material.Textures.TryGetValue("Texture", out texture))
                effectMaterial.Textures.Add("Texture", texture);

            return base.ConvertMaterial(effectMaterial, context);
        }
    }
}
