/*
 * Declares fight endings, special-move categories and ultimate kinds for the engine, then sound
 * cues in the AvatarFighter namespace, each numbered from zero in declaration order.
 */
namespace MyFightEngine
{
    /// <summary>
    /// None is zero, so an unset FightEnding reads as None.
    /// </summary>
    public enum FightEnding { None, Win_P1, Win_P2, DoubleKO, TimeOver, Draw };
    public enum SpecialType { Default, Dashing, Fireball, InAir, Both, Ultimate, Anytime };
    public enum Ultimates
    {
        SuperFireball = 0, Stun,
        PounceStrike, ProjectileShield,
        Invincible, ComboMaker,
        MeteorShower, GroundStomp,
    };
}

namespace AvatarFighter
{
    public enum Sounds
    {
        LightHit = 0, HeavyHit, WooshLight, WooshHeavy, FallThud,
        LightBlock, HeavyBlock, Footstep, Jump, Explosion, MenuMusic,
        CharSelectMusic, Gong, Blip, Swoosh, Laser, Flame, NinjaStar,
        AlienBall, Ultimate, UltFlame,
        FightMusic1, FightMusic2, FightMusic3, FightMusic4,
        EndingMusic, Round1, Round2, Round3, Round4, Round5,
        Ryan, Bill, Alex, Punk, Jimmy, Mike, Cyndi, NewGirl,
        Perfect, GruntLight, GruntHeavy, Throw, Roar, Pain, Attack,
        BillCharge
    };
}
