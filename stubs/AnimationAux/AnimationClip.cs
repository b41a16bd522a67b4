/*
 * Stand-in replacement for AnimationAux's AnimationClip: a named clip with its duration and, per
 * animated bone, the keyframes of that bone's local pose. AnimationClipReader reads what
 * AnimationClipWriter wrote.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace AnimationAux
{
    public class AnimationClip
    {
        /// <summary>
        /// A bone's local pose at Time seconds from the start of the clip.
        /// </summary>
        public class Keyframe
        {
            public double Time { get; set; }
            public Quaternion Rotation { get; set; }
            public Vector3 Translation { get; set; }
            public Vector3 Scale { get; set; }
        }

        /// <summary>
        /// The keyframes of one bone, found in the model by Name, in increasing time.
        /// </summary>
        public class Bone
        {
            public string Name { get; set; }
            public List<Keyframe> Keyframes { get; set; } = new List<Keyframe>();
        }

        public string Name { get; set; }

        /// <summary>
        /// Length of the clip in seconds.
        /// </summary>
        public double Duration { get; set; }

        public List<Bone> Bones { get; set; } = new List<Bone>();
    }

    public class AnimationClipReader : ContentTypeReader<AnimationClip>
    {
        protected override AnimationClip Read(ContentReader input, AnimationClip existingInstance)
        {
            AnimationClip clip = new AnimationClip();
            clip.Name = input.ReadString();
            clip.Duration = input.ReadDouble();

            int boneCount = input.ReadInt32();
            for (int i = 0; i < boneCount; i++)
            {
                AnimationClip.Bone bone = new AnimationClip.Bone();
                bone.Name = input.ReadString();

                int keyframeCount = input.ReadInt32();
                for (int j = 0; j < keyframeCount; j++)
                {
                    AnimationClip.Keyframe keyframe = new AnimationClip.Keyframe();
                    keyframe.Time = input.ReadDouble();
                    keyframe.Rotation = input.ReadQuaternion();
                    keyframe.Translation = input.ReadVector3();
                    keyframe.Scale = input.ReadVector3();
                    bone.Keyframes.Add(keyframe);
                }

                clip.Bones.Add(bone);
            }

            return clip;
        }
    }
}
