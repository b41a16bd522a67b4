/*
 * Draws a skinned model posed by its own bone hierarchy and drives it with at most one animation
 * player at a time. Construction reads clip and skeleton data from the model's Tag and copies the
 * model's bones into a Bone list that mirrors their parent links. Each frame, Update advances the
 * current player. The draw methods compute every bone's absolute transform, build the skinning
 * palette for the shader's Bones parameter and draw each mesh with it. DrawModel uses the first
 * technique with lights and camera; DrawSelected uses the second.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace LastMinuteGame.Core.Animation
{
    public class AnimatedEntity : Entity
    {
        /// <summary>
        /// Animation data taken from the model's Tag; Clips and both draw methods read it, so it is
        /// null for an entity built with the game-only constructor.
        /// </summary>
        private AnimationAux.ModelExtra modelExtra;
        /// <summary>
        /// Current player, or null when no clip is playing; Update skips animation while it is
        /// null.
        /// </summary>
        protected AnimationPlayer animationPlayer;
        private List<Bone> bones = new List<Bone>();

        public List<Bone> Bones
        {
            get { return bones; }
        }

        public List<AnimationAux.AnimationClip> Clips
        {
            get { return modelExtra.Clips; }
        }

        public AnimatedEntity(LastMinuteGame game)
            :base(game)
        {

        }

        public AnimatedEntity(LastMinuteGame game, Physics.Transform transform, Model model)
            : base(game, transform, model)
        {
            // The 'as' cast yields null if the Tag holds anything other than ModelExtra.
            modelExtra = model.Tag as AnimationAux.ModelExtra;

            ObtainBones();
        }

        /// <summary>
        /// Rebuilds the list so bones[i] corresponds to model.Bones[i]. Each parent is looked up by
        /// index among entries already added, so a parent must come before its children in
        /// model.Bones.
        /// </summary>
        private void ObtainBones()
        {
            bones.Clear();

            foreach (ModelBone bone in model.Bones)
            {
                Bone b = new Bone(bone.Name, bone.Transform, (bone.Parent != null) ? bones[bone.Parent.Index] : null);
                bones.Add(b);
            }
        }

        public Bone FindBone(string name)
        {
            foreach (var bone in Bones)
                if (bone.Name == name)
                    return bone;

            return null;
        }

        /// <summary>
        /// Replaces any running clip: the old player is rewound and dropped before a new one is
        /// created for this entity with the optional next and idle clips. The returned player lets
        /// the caller adjust it further.
        /// </summary>
        public AnimationPlayer PlayClip(AnimationAux.AnimationClip clip, bool looping = true, AnimationAux.AnimationClip next = null, AnimationAux.AnimationClip idle = null)
        {
            StopClip();
            animationPlayer = new AnimationPlayer(clip, this, next, idle);
            animationPlayer.Looping = looping;
            return animationPlayer;
        }

        public void StopClip()
        {
            if (animationPlayer != null)
            {
                animationPlayer.Rewind();
                animationPlayer = null;
            }
        }

        public override void Update(GameTime gameTime)
        {
            if (animationPlayer != null)
                animationPlayer.Update(gameTime);
            base.Update(gameTime);
        }

        public override void DrawModel(Camera cam, PlayerIndex player)
        {
            if (IsActive && IsVisible)
            {
                // Absolute transforms are computed in list order, the same parent-first order
                // ObtainBones used.
                Matrix[] boneTransforms = new Matrix[bones.Count];
                for (int i = 0; i < bones.Count; i++)
                {
                    Bone bone = bones[i];
                    bone.ComputeAbsoluteTransform();
                    boneTransforms[i] = bone.AbsoluteTransform;
                }

                // modelExtra.Skeleton lists indices into bones, so Skeleton = [3, 5] fills palette
                // slot 0 from bones[3] and slot 1 from bones[5]. Each matrix applies SkinTransform
                // before the bone's current absolute transform.
                Matrix[] skeleton = new Matrix[modelExtra.Skeleton.Count];
                for (int i = 0; i < modelExtra.Skeleton.Count; i++)
                {
                    Bone bone = bones[modelExtra.Skeleton[i]];
                    skeleton[i] = bone.SkinTransform * bone.AbsoluteTransform;
                }

                foreach (ModelMesh mesh in model.Meshes)
                {
                    // A mesh's effects are shared by its parts, so every parameter is set right
                    // before this mesh is drawn. The technique is set each time because
                    // DrawSelected switches the same effects to their second technique.
                    foreach (Effect effect in mesh.Effects)
                    {
                        // Places the mesh at its parent bone's current pose, then applies the
                        // entity's world matrix.
                        effect.Parameters["World"].SetValue(boneTransforms[mesh.ParentBone.Index] * WorldMatrix());
                        effect.Parameters["WorldViewProj"].SetValue(boneTransforms[mesh.ParentBone.Index] * WorldMatrix() * cam.View * cam.Projection);

                        effect.Parameters["SelectedColor"].SetValue(Color.White.ToVector3());

                        effect.Parameters["Bones"].SetValue(skeleton);

                        effect.CurrentTechnique = effect.Techniques[0];

                        this.LastMinuteGame.Lights.SetUp(effect, player);

                        cam.SetUp(effect);
                    }
                    mesh.Draw();
                }

                if (Collider != null)
                {
                    Collider.DebuggingMode(cam.View, cam.Projection);
                }
            }
        }

        /// <summary>
        /// Same posing and skinning as DrawModel, but uses the effect's second technique and sets
        /// neither lights nor SelectedColor, so SelectedColor keeps whatever DrawModel last wrote.
        /// </summary>
        public override void DrawSelected(Camera cam)
        {
            if (IsActive && IsVisible)
            {
                Matrix[] boneTransforms = new Matrix[bones.Count];
                for (int i = 0; i < bones.Count; i++)
                {
                    Bone bone = bones[i];
                    bone.ComputeAbsoluteTransform();
                    boneTransforms[i] = bone.AbsoluteTransform;
                }

                Matrix[] skeleton = new Matrix[modelExtra.Skeleton.Count];
                for (int i = 0; i < modelExtra.Skeleton.Count; i++)
                {
                    Bone bone = bones[modelExtra.Skeleton[i]];
                    skeleton[i] = bone.SkinTransform * bone.AbsoluteTransform;
                }

                foreach (ModelMesh mesh in model.Meshes)
                {
                    foreach (ModelMeshPart part in mesh.MeshParts)
                    {
                        part.Effect.Parameters["World"].SetValue(boneTransforms[mesh.ParentBone.Index] * WorldMatrix());
                        part.Effect.Parameters["WorldViewProj"].SetValue(boneTransforms[mesh.ParentBone.Index] * WorldMatrix() * cam.View * cam.Projection);

                        part.Effect.Parameters["Bones"].SetValue(skeleton);

                        part.Effect.CurrentTechnique = part.Effect.Techniques[1];

                        cam.SetUp(part.Effect);
                    }
                    mesh.Draw();
                }

                if (Collider != null)
                {
                    Collider.DebuggingMode(cam.View, cam.Projection);
                }
            }
        }
    }
}
