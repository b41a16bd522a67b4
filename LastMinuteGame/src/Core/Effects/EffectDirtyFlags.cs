using System;

namespace LastMinuteGame.Core.Effects
{
    /// <summary>
    /// An enumeration representing the various different dirty flags that
    /// an effect can have.
    /// </summary>
    [Flags]
    public enum EffectDirtyFlags
    {
        /// <summary>
        /// The world view projection matrix.
        /// </summary>
        WorldViewProj = 1 << 0,
        /// <summary>
        /// The texel size.
        /// </summary>
        TexelSize = 1 << 3,
        /// <summary>
        /// All dirty flags.
        /// </summary>
        All = -1
    }
}
