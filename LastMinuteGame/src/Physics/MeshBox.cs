/*
 * One axis-aligned box in world space, built from the vertices of a single model mesh.
 */
using Microsoft.Xna.Framework;

namespace LastMinuteGame.Physics
{
    public class MeshBox
    {
        public BoundingBox BoundingBox { get; set; }

        public MeshBox(BoundingBox boundingBox)
        {
            BoundingBox = boundingBox;
        }

        /// <summary>
        /// Shifts both corners of the box by the same offset.
        /// </summary>
        public void Move(Vector3 offset)
        {
            BoundingBox = new BoundingBox(BoundingBox.Min + offset, BoundingBox.Max + offset);
        }
    }
}
