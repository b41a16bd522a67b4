/*
 * Stand-in replacement for AnimationAux's content writers: mgcb uses them to store ModelExtra (the
 * Tag of an AnimatedModelProcessor model) and its AnimationClips in the .xnb; the game reads them
 * back with ModelExtraReader and AnimationClipReader.
 */
using Microsoft.Xna.Framework.Content.Pipeline;
using Microsoft.Xna.Framework.Content.Pipeline.Serialization.Compiler;

namespace AnimationAux
{
    /// <summary>
    /// Writes ModelExtra and AnimationClip content as counts followed by items, in the order
    /// ModelExtraReader reads them back, and names each type's runtime reader by assembly-qualified
    /// name.
    /// </summary>
    [ContentTypeWriter]
    public class ModelExtraWriter : ContentTypeWriter<ModelExtra>
    {
        protected override void Write(ContentWriter output, ModelExtra value)
        {
            output.Write(value.Skeleton.Count);
            foreach (int index in value.Skeleton)
                output.Write(index);

            output.Write(value.Clips.Count);
            foreach (AnimationClip clip in value.Clips)
                output.WriteObject(clip);
        }

        public override string GetRuntimeReader(TargetPlatform targetPlatform)
        {
            return typeof(ModelExtraReader).AssemblyQualifiedName;
        }
    }

    [ContentTypeWriter]
    public class AnimationClipWriter : ContentTypeWriter<AnimationClip>
    {
        protected override void Write(ContentWriter output, AnimationClip value)
        {
            output.Write(value.Name);
            output.Write(value.Duration);

            output.Write(value.Bones.Count);
            foreach (AnimationClip.Bone bone in value.Bones)
            {
                output.Write(bone.Name);
                output.Write(bone.Keyframes.Count);
                foreach (AnimationClip.Keyframe keyframe in bone.Keyframes)
                {
                    output.Write(keyframe.Time);
                    output.Write(keyframe.Rotation);
                    output.Write(keyframe.Translation);
                    output.Write(keyframe.Scale);
                }
            }
        }

        public override string GetRuntimeReader(TargetPlatform targetPlatform)
        {
            return typeof(AnimationClipReader).AssemblyQualifiedName;
        }
    }
}
