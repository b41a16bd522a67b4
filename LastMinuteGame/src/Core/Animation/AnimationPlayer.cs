/*
 * Plays one animation clip on an AnimatedEntity. Update advances the clip by the elapsed time
 * scaled by Speed and poses the entity's bones, matched to the clip's bones by name, by
 * interpolating between the two keyframes around the current time. A looping clip wraps around;
 * a clip that does not loop goes on with the next clip (played once), then with the idle clip
 * (looping), and holds its last pose when neither is left.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace LastMinuteGame.Core.Animation
{
    public class AnimationPlayer
    {
        private AnimationAux.AnimationClip clip;
        private AnimationAux.AnimationClip next;
        private AnimationAux.AnimationClip idle;
        private AnimatedEntity entity;
        /// <summary>
        /// The entity's bone for each of the clip's bones, or null when the entity has no bone of
        /// that name.
        /// </summary>
        private List<Bone> bones = new List<Bone>();
        /// <summary>
        /// Current time in the clip, in seconds.
        /// </summary>
        private double position;

        public bool Looping { get; set; }

        /// <summary>
        /// Playback rate: 1 plays the clip in its own time, 0.5 at half speed.
        /// </summary>
        public float Speed { get; set; } = 1.0f;

        public AnimationPlayer(AnimationAux.AnimationClip clip, AnimatedEntity entity, AnimationAux.AnimationClip next = null, AnimationAux.AnimationClip idle = null)
        {
            this.entity = entity;
            this.next = next;
            this.idle = idle;
            SetClip(clip);
        }

        private void SetClip(AnimationAux.AnimationClip clip)
        {
            this.clip = clip;
            bones.Clear();
            foreach (AnimationAux.AnimationClip.Bone bone in clip.Bones)
                bones.Add(entity.FindBone(bone.Name));
            Rewind();
        }

        /// <summary>
        /// Goes back to the start of the current clip and poses the bones there.
        /// </summary>
        public void Rewind()
        {
            position = 0;
            Pose();
        }

        public void Update(GameTime gameTime)
        {
            position += gameTime.ElapsedGameTime.TotalSeconds * Speed;

            if (position >= clip.Duration)
            {
                if (Looping)
                {
                    position = (clip.Duration > 0) ? position % clip.Duration : 0;
                }
                else if (next != null || idle != null)
                {
                    // The time past the end carries over into the following clip.
                    double overrun = position - clip.Duration;
                    if (next != null)
                    {
                        SetClip(next);
                        next = null;
                    }
                    else
                    {
                        SetClip(idle);
                        idle = null;
                        Looping = true;
                    }
                    position = overrun;
                }
                else
                {
                    position = clip.Duration;
                }
            }

            Pose();
        }

        /// <summary>
        /// Sets every matched bone's local pose to its keyframes at the current position: scale and
        /// translation are lerped, rotation is slerped.
        /// </summary>
        private void Pose()
        {
            for (int i = 0; i < bones.Count; i++)
            {
                List<AnimationAux.AnimationClip.Keyframe> keyframes = clip.Bones[i].Keyframes;
                if (bones[i] == null || keyframes.Count == 0)
                    continue;

                // k is the last keyframe at or before the position; before the first keyframe the
                // first one is used, after the last one the last one.
                int k = 0;
                while (k + 1 < keyframes.Count && keyframes[k + 1].Time <= position)
                    k++;

                AnimationAux.AnimationClip.Keyframe a = keyframes[k];
                Vector3 scale = a.Scale;
                Quaternion rotation = a.Rotation;
                Vector3 translation = a.Translation;

                if (k + 1 < keyframes.Count && position > a.Time)
                {
                    AnimationAux.AnimationClip.Keyframe b = keyframes[k + 1];
                    float t = (float)((position - a.Time) / (b.Time - a.Time));
                    scale = Vector3.Lerp(a.Scale, b.Scale, t);
                    rotation = Quaternion.Slerp(a.Rotation, b.Rotation, t);
                    translation = Vector3.Lerp(a.Translation, b.Translation, t);
                }

                bones[i].AnimatedTransform = Matrix.CreateScale(scale) * Matrix.CreateFromQuaternion(rotation) * Matrix.CreateTranslation(translation);
            }
        }
    }
}
