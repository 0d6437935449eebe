/*
 * Names the AI's states as enum members numbered from zero in declaration order, with None as the
 * zero default and values counting up to Ultimate.
 */
namespace AvatarFighter
{
    /// <summary>
    /// The Shallow Blue of AvatarFighter
    /// </summary>
    public enum AIState
    {
        None = 0, Move, Sweep, Throw, JumpIn,
        Special_1, RunIn, Special_2, Poke,
        Special_3, RegularCombo, Defend, SweepCombo,
        Special_4, LaunchCombo, Counter,
        MAX, MidHit, Juggle, CloseDistance, KeepAtDistance,
        FireballTrap, AttackThroughFireball, JumpFireball, LightAttack, HeavyAttack,
        Block, BlockFireball, Dodge, Ultimate
    };
}
