/*
 * Declares the fight engine's shared types: a character record, fight states, special moves,
 * particle and character kinds, attack buttons, hit types and a combo tally.
 */
namespace MyFightEngine
{
    /// <summary>
    /// A default Character has a null name and type Abe, since Abe is zero.
    /// </summary>
    public struct Character
    {
        public string name;
        public CharacterType type;
    };

    public enum FightState { StartRound = 0, Fighting, EndRound, FightOver, Quit };
    public enum SpecialMoves
    {
        RisingUppercut = 0, Fireball, DivingKick, ShadowKick, SuperThrow, ShoulderTackle,
        PunchCombo, Headbutt, NinjaStar, RollingKick, TeleportKick,
        TwinOrbs, RisingKicks, BallCharge, AirFireball,
        TornadoKick, Meteor, FlyingKick, FreezeBall, Kunai
    };
    public enum ParticleType
    {
        LightHit = 0, HeavyHit, Block, Magic, StompDust, FireballHit, FallDust,
        DustLeft, DustRight, TornadoDust, FireballTrail, IceballTrail, MeteorTrail, Uppercut,
        FireSmoke, Flame, GreenFire, Teleport, Zoom,
        /// <summary>
        /// MAX is 19, the number of particle kinds before it.
        /// </summary>
        MAX
    };
    public enum CharacterType
    {
        Abe = 0, Jeffy, Li, Punk,
        Alien, Boxer, Cyndi, Jill,
        /// <summary>
        /// MAX is 10, one past Random, so Custom and Random count toward it.
        /// </summary>
        Custom, Random, MAX
    };
    public enum AttackButton { Punch = 0, Kick };
    public enum HitType
    {
        Default = 0, Knockdown, KnockbackFar, KnockbackFarUp, Sweep, NoKnockback,
        StandsUp, RisingKnockdown, Uppercut, Stun, Deflected, Throw, SuperThrow,
        MutedJuggle
    };
    /// <summary>
    /// By default froze is false and both Count and Damage are zero.
    /// </summary>
    public struct ComboInfo
    {
        public bool froze;
        public int Count;
        public float Damage;
    }
}
