/*
 * Game-wide physics values and the box tests used for movement and triggers. The tests only
 * compare the boxes the colliders already hold; an entity without a collider never collides or
 * triggers anything.
 */
using LastMinuteGame.Core;
using LastMinuteGame.Game;
using System.Collections.Generic;

namespace LastMinuteGame.Physics
{
    public class PhysicsModule
    {
        /// <summary>
        /// Set from the Physics settings category when the game loads its content.
        /// </summary>
        public float Gravity { get; set; }

        /// <summary>
        /// True when any box of the entity meets any box of another entity's collider.
        /// </summary>
        public static bool CheckCollision(Entity entity, IEnumerable<Entity> others)
        {
            if (entity.Collider == null)
                return false;

            foreach (Entity other in others)
            {
                if (other != entity && other.Collider != null &&
                    Intersects(entity.Collider.BoundingBoxes, other.Collider.BoundingBoxes))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// True when a box of the caller meets a trigger of the owner.
        /// </summary>
        public static bool CheckTrigger(Entity caller, Entity owner)
        {
            if (caller.Collider == null || owner.Collider == null)
                return false;

            return Intersects(caller.Collider.BoundingBoxes, owner.Collider.Triggers);
        }

        /// <summary>
        /// True when a trigger of the trap's special collider meets a box of the entity.
        /// </summary>
        public static bool CheckSpecialTrigger(Trap trap, Entity entity)
        {
            if (trap.SpecialCollider == null || entity.Collider == null)
                return false;

            return Intersects(trap.SpecialCollider.Triggers, entity.Collider.BoundingBoxes);
        }

        private static bool Intersects(List<MeshBox> first, List<MeshBox> second)
        {
            foreach (MeshBox a in first)
            {
                foreach (MeshBox b in second)
                {
                    if (a.BoundingBox.Intersects(b.BoundingBox))
                        return true;
                }
            }
            return false;
        }
    }
}
