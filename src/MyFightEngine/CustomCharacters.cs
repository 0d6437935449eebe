/*
 * Groups a character's movement tuning values (speeds, jump velocity, gravity) with the animation
 * used for each attack input and stance, and lists three kinds of special move.
 */
namespace MyFightEngine
{
    public struct CharacterStats
    {
        public CharacterType character;

        public float forwardSpeed, backwardSpeed, jumpVelY, runSpeed, gravity;

        public AnimationType idle, LP, HP, LK, HK;
        public AnimationType crLP, crHP, crLK, crHK;
        public AnimationType clLP, clHP, clLK, clHK;
        public AnimationType jLP, jHP, jLK, jHK;
        public AnimationType jUpLP, jUpHP, jUpLK, jUpHK;
        public AnimationType dfLK;
        public AnimationType midHit;
    }
}

namespace AvatarFighter
{
    public enum SpecialMoveType { ChargingMove, AntiAir, Fireball };
}
