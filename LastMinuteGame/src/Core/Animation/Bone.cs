/*
 * One node of an animated entity's hierarchy, mirroring a ModelBone. It keeps the bind transform
 * from the model, the inverse of its absolute bind pose for skinning, and the local pose an
 * AnimationPlayer last gave it. ComputeAbsoluteTransform combines the current local pose with the
 * parent's absolute transform, so parents must be computed before their children.
 */
using Microsoft.Xna.Framework;

namespace LastMinuteGame.Core.Animation
{
    public class Bone
    {
        private Bone parent;
        private Matrix bindTransform;

        public string Name { get; private set; }

        /// <summary>
        /// Inverse of the absolute bind pose: takes a skinned vertex from model space into this
        /// bone's space, so SkinTransform * AbsoluteTransform is the bone's skinning matrix.
        /// </summary>
        public Matrix SkinTransform { get; private set; }

        /// <summary>
        /// The bone's current pose relative to the model root; it starts as the absolute bind pose
        /// and is refreshed by ComputeAbsoluteTransform.
        /// </summary>
        public Matrix AbsoluteTransform { get; private set; }

        /// <summary>
        /// Local pose set by the animation player; null leaves the bone in its bind transform.
        /// </summary>
        public Matrix? AnimatedTransform { get; set; }

        public Bone(string name, Matrix bindTransform, Bone parent)
        {
            Name = name;
            this.bindTransform = bindTransform;
            this.parent = parent;

            // The parent was built first, so its AbsoluteTransform is still its absolute bind pose.
            AbsoluteTransform = (parent != null) ? bindTransform * parent.AbsoluteTransform : bindTransform;
            SkinTransform = Matrix.Invert(AbsoluteTransform);
        }

        public void ComputeAbsoluteTransform()
        {
            Matrix local = AnimatedTransform ?? bindTransform;
            AbsoluteTransform = (parent != null) ? local * parent.AbsoluteTransform : local;
        }
    }
}
