/*
 * Wraps a loaded shader effect to expose its outline, fill, scene and blur inputs as typed
 * properties. The constructor looks up each named shader parameter once. Texture, color and blur
 * setters write straight into those parameters, while the matrix setters and FillTexture store or
 * write their input and raise a dirty flag. When the effect is applied, OnApply turns those flags
 * into derived values: the combined world-view-projection matrix and the fill texture's texel
 * size. The shader must declare parameters with exactly the names used in the lookup.
 */
using Microsoft.Xna.Framework.Graphics;

using Microsoft.Xna.Framework;

namespace LastMinuteGame.Core.Effects
{ 
    public class OutlineEffect : Effect, IEffectMatrices
    {
        /// <summary>
        /// Parameter handles cached by CacheEffectParameters; every property reads or writes
        /// through them.
        /// </summary>
        EffectParameter worldParam;
        EffectParameter worldViewProjParam;
        EffectParameter texelSizeParam;
        EffectParameter outlineColorParam;
        EffectParameter fillTexParam;
        EffectParameter grabTexParam;
        EffectParameter sceneTexParam;

        EffectParameter offsetParam;
        EffectParameter weightParam;
        EffectParameter maxWeightsParam;

        // Matrices
        Matrix world = Matrix.Identity;
        Matrix view = Matrix.Identity;
        Matrix projection = Matrix.Identity;
        /// <summary>
        /// Starts as All so the first Apply computes both derived values even if no setter has run.
        /// </summary>
        EffectDirtyFlags dirtyFlags = EffectDirtyFlags.All;

        #region properties

        public Matrix World
        {
            get { return world; }
            // Only flags the product, which is rebuilt on the next Apply, so several matrix
            // changes between draws cost one multiplication.
            set { world = value; dirtyFlags |= EffectDirtyFlags.WorldViewProj; }
        }
        public Matrix View
        {
            get { return view; }
            set { view = value; dirtyFlags |= EffectDirtyFlags.WorldViewProj; }
        }
        public Matrix Projection
        {
            get { return projection; }
            set { projection = value; dirtyFlags |= EffectDirtyFlags.WorldViewProj; }
        }

        public Vector3 OutlineColor
        {
            get { return outlineColorParam.GetValueVector3(); }
            set { outlineColorParam.SetValue(value); }
        }

        public Texture2D FillTexture
        {
            get { return fillTexParam.GetValueTexture2D(); }
            // The texel size depends on the texture's dimensions, so it is recomputed on the next
            // Apply.
            set { fillTexParam.SetValue(value); dirtyFlags |= EffectDirtyFlags.TexelSize; }
        }

        public Texture2D GrabTexture
        {
            get { return grabTexParam.GetValueTexture2D(); }
            set { grabTexParam.SetValue(value); }
        }       

        public Texture2D SceneTexture
        {
            get { return sceneTexParam.GetValueTexture2D(); }
            set { sceneTexParam.SetValue(value); }
        }

        public float[] BlurOffsets
        {
            get { return offsetParam.GetValueSingleArray(); }
            set { offsetParam.SetValue(value); }
        }

        public float[] BlurWeights
        {
            get { return weightParam.GetValueSingleArray(); }
            set { weightParam.SetValue(value); }
        }

        /// <summary>
        /// Stored in the shader's MaxWeights parameter alongside the BlurOffsets and BlurWeights
        /// arrays.
        /// </summary>
        public int BlurNumber
        {
            get { return maxWeightsParam.GetValueInt32(); }
            set { maxWeightsParam.SetValue(value); }
        }

        #endregion

        public OutlineEffect(Effect effect)
            : base(effect)
        {
            // Parameters must be cached before any property is set, because the setters write
            // through the cached handles.
            CacheEffectParameters(null);
            OutlineColor = Color.Aqua.ToVector3();
        }

        protected OutlineEffect(OutlineEffect cloneSource)
            : base(cloneSource)
        {
            // Handles are fetched again from this effect's own parameter collection. The clone's
            // dirty flags start at All from the field initializer, so its first Apply rebuilds the
            // derived values.
            CacheEffectParameters(cloneSource);

            world = cloneSource.World;
            view = cloneSource.View;
            projection = cloneSource.Projection;
        }

        public override Effect Clone()
        {
            return new OutlineEffect(this);
        }

        private void CacheEffectParameters(OutlineEffect cloneSource)
        {
            worldParam = Parameters["World"];
            worldViewProjParam = Parameters["WorldViewProj"];
            texelSizeParam = Parameters["TexelSize"];

            outlineColorParam = Parameters["OutlineColor"];

            fillTexParam = Parameters["FillTexture"];
            grabTexParam = Parameters["GrabTexture"];
            sceneTexParam = Parameters["SceneTexture"];

            offsetParam = Parameters["offset"];  
            weightParam = Parameters["weight"];
            maxWeightsParam = Parameters["MaxWeights"];
        }

        protected override void OnApply()
        {
            // Only these helpers clear flags, so a derived value whose flag is clear keeps what
            // was last written.
            dirtyFlags = SetWorldViewProj(dirtyFlags, ref world, ref view, ref projection, worldViewProjParam);
            dirtyFlags = SetTexelSize(dirtyFlags, fillTexParam, texelSizeParam);   
        }

        /// <summary>
        /// Writes world * view * projection in that order and clears the flag; when the flag is
        /// already clear it writes nothing and returns the flags unchanged.
        /// </summary>
        public virtual EffectDirtyFlags SetWorldViewProj(EffectDirtyFlags dirtyFlags,
                                                    ref Matrix world,
                                                    ref Matrix view,
                                                    ref Matrix projection,
                                                    EffectParameter worldViewProjParam)
        {
            if ((dirtyFlags & EffectDirtyFlags.WorldViewProj) != 0)
            {
                Matrix wv;
                Matrix.Multiply(ref world, ref view, out wv);

                Matrix wvp;
                Matrix.Multiply(ref wv, ref projection, out wvp);

                worldViewProjParam.SetValue(wvp);

                dirtyFlags &= ~EffectDirtyFlags.WorldViewProj;
            }

            return dirtyFlags;
        }

        EffectDirtyFlags SetTexelSize(EffectDirtyFlags dirtyFlags, EffectParameter fillTexParam, EffectParameter texelSizeParam)
        {
            if ((dirtyFlags & EffectDirtyFlags.TexelSize) != 0)
            {
                Texture2D fillTex = fillTexParam.GetValueTexture2D();
                if (fillTex != null)
                {
                    // Size of one texel in texture coordinates: a 512 by 256 fill texture gives
                    // (1/512, 1/256), about (0.00195, 0.00391).
                    texelSizeParam.SetValue(new Vector2(1.0f / fillTex.Width, 1.0f / fillTex.Height));
                }
                else
                {
                    // We can't apply a blur without a texture, so just set
                    // the texel size to some arbitrary value (1x1).
                    texelSizeParam.SetValue(Vector2.One);
                }

                dirtyFlags &= ~EffectDirtyFlags.TexelSize;
            }

            return dirtyFlags;
        }
    }
}
