/*
 * Numbers every animation a fighter can play, from zero in declaration order. Two marker members
 * bracket the special and ultimate moves so that a range check can classify an animation. Two
 * trailing aliases reuse existing values rather than adding new ones.
 */
namespace MyFightEngine
{
    public enum AnimationType
    {
        Default = 0,
        MoveForward, MoveBackward, Stance_Mid,
        Idle_Mike, Idle_Sid, Idle_Cyndi, Idle_Li, Stance_Low,
        Crouch, Stand, JumpLanded, MoveLanded,
        Attack_CrouchKick, Attack_Throw, Attack_LowPunch, Attack_Jab, Attack_MidPunch,
        Attack_LightHighKick, Attack_Fierce, Attack_HighKick, Attack_KungfuPunches,
        Attack_AxeKick, Attack_Sweep, Attack_SlideSweep, Attack_ChunSweep, Attack_SideKick,
        Attack_SideKickHigh, Attack_KaratePunch, Attack_StandLowKick, Attack_AdvStandLowKick, Attack_MidPunchFar,
        Attack_SoccerKick, Attack_Roundhouse, Attack_Uppercut, Attack_DropKick, Attack_DropKickLight, Attack_WireJumpKick,
        /// <summary>
        /// Special_START is 38, so Special_DragonPunch at 39 is the first value strictly inside the
        /// range, and any member added between the markers counts as special.
        /// </summary>
        Special_START,  // using for < > checks
        Special_DragonPunch, Special_DragonPunchHigh, Special_Fireball, Special_FireballSlow,
        Alien_TwinBallUp, Alien_TwinBall, Alien_Teleport, Special_NinjaStarHard, Special_NinjaStar,
        Special_WireKick, Special_WireKickLight, Special_DivingKick, Special_DivingKickLong,
        Jeffy_ShoulderCharge, Jeffy_ShoulderChargeLight, Jeffy_SuperThrow,
        Special_Ball, Special_BallLight, Special_ShadowKick, Special_ShadowKickHigh,
        Special_PunchCombo, Special_PunchComboLong, Special_TripleKick, Special_Headbutt, Special_HeadbuttHeavy,
        Special_TeleportKickFake, Special_TeleportKick, Special_TornadoKickLight,
        Special_TornadoKickHeavy, Special_YangKickLight, Special_YangKick,
        Special_FeiLong1, Special_FeiLong2, Special_FeiLong3, Special_Meteor, Special_MeteorSlow,
        Special_TeleportPunch, Special_Freeze, Special_FreezeSlow,
        Special_AirFireballSlow, Special_AirFireballFast, Special_FlyingKick, Special_FlyingKickLow,
        Special_Teleport, Special_Kunai, Special_KunaiHeavy,
        Ultimate_Abe, Ultimate_Jeffy, Ultimate_Boxer, Ultimate_Li, Ultimate_Alien,
        Ultimate_SomeGirl, Ultimate_Stomp, Ultimate_Meteor,
        /// <summary>
        /// Blocks, jumps, hits and the other states after Special_END fall outside the range.
        /// </summary>
        Special_END,           // using for < > checks
        Block_High, Block_Low,
        JumpForward, JumpUp, JumpBackward, Flip,
        JumpKick, JumpKick2, JumpPunch, DashForward, DashBackward,
        Deflected, DeflectedThrow, Throw, SuperThrow,
        Hit_SuperThrown, Hit_Thrown, Hit_InAir, Hit_High_Short, Hit_Mid_Short,
        Hit_High, Hit_Mid, Hit_Stun, Hit_Crouch, Hit_Crouch_Short, Hit_Swept, Hit_Frozen,
        GetUp, Fall, FallQuickRise, Dead, Win,
        /// <summary>
        /// MAX is the count of real animations, because the aliases below take explicit values and
        /// do not move it.
        /// </summary>
        MAX,
        /// <summary>
        /// Because Guard shares Block_High's value, a switch cannot list both as case labels, and
        /// ToString on that value may return either name.
        /// </summary>
        Guard = Block_High, // the standing guard, under the name AIBrain uses
        /// <summary>
        /// At -1 it sits below Default and Special_START, so it fails the special range check and
        /// is never a valid index from zero.
        /// </summary>
        NULL = -1,          // no animation
    };
}
