/*
 * Base game object drawn in each player's view. It pairs a model with a Transform, caches the
 * world matrix, and can carry collision boxes, trigger volumes, an outline pass for selection, a
 * shadow-map pass and its own sound controller. Setting Transform wires that Transform's
 * PropertyChanged event to mark the cached matrix dirty, so WorldMatrix rebuilds it only after a
 * change. TriggerCallers tracks which entities are inside this one's trigger: OnTrigger adds a
 * caller once, and Update removes any caller the physics check no longer reports. Destroy drops
 * the model and collider and stops all drawing and updating.
 */
using LastMinuteGame.Core.Effects;
using LastMinuteGame.Game;
using LastMinuteGame.Physics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace LastMinuteGame.Core
{
    public class Entity : DrawableGameComponent
    {
        public LastMinuteGame LastMinuteGame;
        protected bool isActive;
        private bool selected;
        private Transform transform;
        protected Matrix world;
        protected Model model;
        public Color color;

        protected OutlineEffect outline;
        protected Effect shadowMap;
        public XACTSoundControler soundControler;

        /// <summary>
        /// Set whenever Transform is replaced or reports a property change. WorldMatrix clears it
        /// after rebuilding world.
        /// </summary>
        private bool worldDirty;

        public virtual bool IsActive
        {
            get { return isActive; }
            set { isActive = value; }
        }

        public virtual bool Selected
        {
            get { return selected; }
            set { selected = value; }
        }

        public bool IsVisible { get; set; }
        public bool IsDestroyed { get; private set; }
        public string Name { get; set; }
        public string Tag { get; set; }

        public Transform Transform
        {
            get { return transform; }
            set
            {
                if (transform != null)
                    transform.PropertyChanged -= Transform_PropertyChanged;
                transform = value;
                if (transform != null)
                    transform.PropertyChanged += Transform_PropertyChanged;
                worldDirty = true;
            }
        }

        public ColliderBox Collider { get; set; }

        public Model Model
        {
            get { return model; }
            set { model = value; }
        }

        public List<Entity> TriggerCallers { get; private set; }
        /// <summary>
        /// Highlight tint for a selected PickableItem: yellow when the DebuggingMode setting is on,
        /// white otherwise. The setting is read once, when each entity is constructed.
        /// </summary>
        public Color SelectedColor { get; set; } = Settings.Get<bool>(SettingsCategory.Core, "DebuggingMode") ? Color.Yellow : Color.White;

        /// <summary>
        /// Chains to the game-only constructor first, which sets IsVisible to false; this
        /// constructor then makes the entity visible. Setting Transform marks the matrix dirty and
        /// listens for its changes, so the WorldMatrix call that follows computes world
        /// immediately.
        /// </summary>
        public Entity(LastMinuteGame game, Transform transform, Model model) : this(game)
        {
            this.model = model;
            IsVisible = true;
            Transform = transform;
            world = WorldMatrix();
            outline = new OutlineEffect(game.Effects.OutlineEffect);
        }

        private void Transform_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            worldDirty = true;
        }

        public Entity(LastMinuteGame game) : base(game)
        {
            LastMinuteGame = game;
            soundControler = new XACTSoundControler(game, game.SoundCooldown);
            TriggerCallers = new List<Entity>();
            IsActive = true;
            IsVisible = false;
        }

        /// <summary>
        /// The first call creates the collider. Each later call builds another ColliderBox from the
        /// same model and transform and appends only its bounding boxes.
        /// </summary>
        public virtual void CreateBoundingBox()
        {
            if (Collider == null)
                Collider = new ColliderBox(model, Transform, LastMinuteGame);
            else
            {
                ColliderBox col = new ColliderBox(model, Transform, LastMinuteGame);
                Collider.BoundingBoxes.AddRange(col.BoundingBoxes);
            }
        }

        /// <summary>
        /// Replaces any existing collider outright. CreateTriggerFromModel, by contrast, appends
        /// its triggers to an existing collider.
        /// </summary>
        public void CreateTrigger(string triggerName)
        {
            Collider = new ColliderBox(model, Transform, triggerName, LastMinuteGame);
        }

        public void CreateTriggerFromModel(Model triggerModel, string triggerName="trigger")
        {

            if (Collider == null)
                Collider = new ColliderBox(triggerModel, Transform, triggerName, LastMinuteGame);
            else
            {
                ColliderBox col = new ColliderBox(triggerModel, Transform, triggerName, LastMinuteGame);
                Collider.Triggers.AddRange(col.Triggers);
            }
        }

        /// <summary>
        /// Draws every mesh part with the outline effect instead of the model's own effects, using
        /// the camera's matrices. It issues indexed draws directly on the graphics device.
        /// </summary>
        public virtual void DrawSelected(Camera cam)
        {
            if (IsActive && IsVisible)
            {
                // Bone transforms place each mesh relative to the model root before the entity's
                // world matrix is applied.
                Matrix[] transforms = new Matrix[model.Bones.Count];
                model.CopyAbsoluteBoneTransformsTo(transforms);

                foreach (ModelMesh mesh in model.Meshes)
                {
                    outline.World = transforms[mesh.ParentBone.Index] * WorldMatrix();
                    outline.View = cam.View;
                    outline.Projection = cam.Projection;
                    outline.CurrentTechnique = outline.Techniques[0];
                    
                    foreach (ModelMeshPart part in mesh.MeshParts)
                    {
                        base.GraphicsDevice.SetVertexBuffer(part.VertexBuffer, part.VertexOffset);
                        base.GraphicsDevice.Indices = part.IndexBuffer;
                        outline.CurrentTechnique.Passes[0].Apply();
                        base.GraphicsDevice.DrawIndexedPrimitives(
                            PrimitiveType.TriangleList,
                            0,
                            part.StartIndex,
                            part.PrimitiveCount);
                    }
                }
            }
        }

        public virtual void DrawModel(Camera cam, PlayerIndex player)
        {
            DrawModel(cam.View, cam.Projection, cam.CameraPosition, player);
        }

        public virtual void DrawModel(Matrix view, Matrix projection, Vector3 cameraPosition, PlayerIndex player)
        {
            if (IsActive && IsVisible)
            {
                Matrix[] transforms = new Matrix[model.Bones.Count];
                model.CopyAbsoluteBoneTransformsTo(transforms);

                foreach (ModelMesh mesh in model.Meshes)
                {
                    // Meshes named trigger are never drawn.
                    if (mesh.Name != "trigger")
                    {
                        // An entity named Mirror is set up through CubeMapSetUp and is also given
                        // InverseWorld, the transposed inverse of its world matrix. Every other
                        // entity takes the lit path, with sun and point lights and a selection
                        // tint.
                        if (Name == "Mirror")
                        {
                            foreach (Effect effect in mesh.Effects)
                            {
                                LastMinuteGame.CubeMapSetUp(effect, player);

                                effect.CurrentTechnique = effect.Techniques[0];

                                effect.Parameters["World"].SetValue(transforms[mesh.ParentBone.Index] * WorldMatrix());
                                effect.Parameters["View"].SetValue(view);
                                effect.Parameters["Projection"].SetValue(projection);

                                Camera.SetUp(effect, cameraPosition);

                                effect.Parameters["InverseWorld"].SetValueTranspose(Matrix.Invert(transforms[mesh.ParentBone.Index] * WorldMatrix()));
                            }

                            mesh.Draw();
                        }
                        else
                        {
                            foreach (Effect effect in mesh.Effects)
                            {
                                effect.Parameters["World"].SetValue(transforms[mesh.ParentBone.Index] * WorldMatrix());
                                // WorldViewProj is premultiplied on the CPU. XNA matrices apply
                                // from left to right, so world comes first and projection last.
                                effect.Parameters["WorldViewProj"].SetValue(transforms[mesh.ParentBone.Index] * WorldMatrix() * view * projection);

                                effect.CurrentTechnique = effect.Techniques[0];

                                // Only a selected PickableItem gets its tint. Every other case
                                // sends white, so a tint set by an earlier draw through the same
                                // effect does not carry over.
                                if (this is PickableItem && Selected)
                                {
                                    effect.Parameters["SelectedColor"].SetValue(SelectedColor.ToVector3());
                                }
                                else
                                {
                                    effect.Parameters["SelectedColor"].SetValue(Color.White.ToVector3());
                                }

                                // Light parameters are rewritten for every effect on every draw,
                                // so the two players can see different sun and point-light sets on
                                // the same model.
                                LastMinuteGame.Lights.SetUp(effect, player);
                                Camera.SetUp(effect, cameraPosition);
                            }
                            mesh.Draw();
                        }
                    }
                }

                if (Collider != null)
                {
                    Collider.DebuggingMode(view, projection);
                }
            }
        }

        /// <summary>
        /// Repeated calls for the same caller do nothing until Update removes that caller on exit.
        /// A null caller is ignored.
        /// </summary>
        public virtual void OnTrigger(Entity caller)
        {
            if (caller != null && !TriggerCallers.Contains(caller))
            {
                OnTriggerEnter(caller);
            }
        }

        /// <summary>
        /// An override must still add the caller. Otherwise OnTrigger treats every later call as a
        /// new entry, and Update never calls OnTriggerExit for that caller.
        /// </summary>
        public virtual void OnTriggerEnter(Entity caller)
        {
            TriggerCallers.Add(caller);
        }

        /// <summary>
        /// Applies scale, then rotation, then translation. Example: with scale 2, no rotation and
        /// position (10, 0, 0), a vertex at (1, 0, 0) ends up at (12, 0, 0).
        /// </summary>
        protected Matrix WorldMatrix()
        {
            if (worldDirty)
            {
                world = Matrix.CreateScale(Transform.ScaleX, Transform.ScaleY, Transform.ScaleZ) *
                        Matrix.CreateFromQuaternion(Transform.Rotation) *
                        Matrix.CreateTranslation(Transform.Position);
                worldDirty = false;
            }
            return world;
        }

        /// <summary>
        /// Unlike DrawModel, this checks only IsActive and not IsVisible, so a hidden but active
        /// entity is still drawn into the shadow map. Each part's effect is rebound to shadowMap
        /// before the mesh is drawn and given back afterwards, so DrawModel keeps its own effects.
        /// </summary>
        public virtual void DrawShadowMap(Matrix view, Matrix projection, Vector3 lightDir, Matrix lightViewProjection)
        {
            if (IsActive)
            {
                Matrix[] transforms = new Matrix[model.Bones.Count];
                model.CopyAbsoluteBoneTransformsTo(transforms);

                foreach (ModelMesh mesh in model.Meshes)
                {
                    Effect[] effects = mesh.MeshParts.Select(part => part.Effect).ToArray();
                    foreach (ModelMeshPart part in mesh.MeshParts)
                    {
                        part.Effect = shadowMap;

                        shadowMap.CurrentTechnique = shadowMap.Techniques["CreateShadowMap"];
                        shadowMap.Parameters["World"].SetValue(transforms[mesh.ParentBone.Index] * WorldMatrix());
                        shadowMap.Parameters["View"].SetValue(view);
                        shadowMap.Parameters["Projection"].SetValue(projection);
                        shadowMap.Parameters["LightDirection"].SetValue(lightDir);
                        shadowMap.Parameters["LightViewProj"].SetValue(lightViewProjection);
                    }

                    mesh.Draw();
                    for (int i = 0; i < effects.Length; i++)
                        mesh.MeshParts[i].Effect = effects[i];
                }
            }
        }

        public override void Update(GameTime gameTime)
        {
            if (!IsDestroyed)
            {
                soundControler.Update(gameTime);

                // Enumerable.Reverse buffers a copy of the list, so OnTriggerExit can remove
                // callers from TriggerCallers without breaking the loop. The explicit type
                // argument selects this LINQ method rather than List.Reverse, which reverses in
                // place.
                foreach (Entity callers in TriggerCallers.Reverse<Entity>())
                {
                    if (!PhysicsModule.CheckTrigger(callers, this))
                    {
                        OnTriggerExit(callers);
                    }
                }
                base.Update(gameTime);
            }
        }

        public virtual void OnTriggerExit(Entity caller)
        {
            TriggerCallers.Remove(caller);
        }

        /// <summary>
        /// Both IsActive and IsVisible become false, so the draw methods skip the entity, and
        /// IsDestroyed makes Update skip all its work. TriggerCallers and Selected are kept as they
        /// are.
        /// </summary>
        public virtual void Destroy()
        {
            Collider = null;
            Model = null;
            IsActive = false;
            IsVisible = false;

            IsDestroyed = true;
        }
    }
}
