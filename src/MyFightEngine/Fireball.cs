/*
 * Holds one projectile's position, velocity, hit area and stats, and Clone copies every field into
 * a new instance.
 */
using Microsoft.Xna.Framework;

namespace MyFightEngine
{
    public class Fireball
    {
        public int? id;
        public Rectangle HitArea;
        public Vector2 Position, Velocity;
        public int owner, damage, size, kind;
        public AnimationType src;

        public Fireball Clone()
        {
            return (Fireball)MemberwiseClone();
        }
    }
}
