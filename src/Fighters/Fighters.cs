/*
 * Defines eight fighters on one shared base that differ in their two specials, ultimate, voice
 * pitch, CPU brain and stats. The base constructor stores the specials and ultimate, reads the
 * ultimate's cooldown from a table and installs a generic brain, which three subclasses replace
 * with their own. Each subclass builds its stats through the shared Stats helper. SetStats picks
 * the matching table by type test and passes it to SetBuiltin.
 */
using Microsoft.Xna.Framework;
using AvatarFighter;
using MyFightEngine;
using A = MyFightEngine.AnimationType;

namespace Fighters
{
    // the eight built-in fighters: move set, specials, ultimate and CPU brain
    class Builtin : Avatar
    {
        /// <summary>
        /// Runs before each subclass constructor body, so the brains set by Abe, Alien and Boxer
        /// replace the generic one made here; ai is filled only when still null.
        /// </summary>
        public Builtin(Player p, Vector2 pos, SpecialMoves s1, SpecialMoves s2, Ultimates ult, int pitch) : base(p, pos)
        {
            specials = new SpecialMoves[] { s1, s2 };
            ultimateType = ult;
            // The cooldown is looked up with the ultimate's enum value as an index into
            // SpecialMove.ultimates.
            ULT_COOLDOWN = SpecialMove.ultimates[(int)ult].ultCooldown;
            voicePitch = pitch;
            if (ai == null)
                ai = new AIBrain(this);
        }

        /// <summary>
        /// Derives all speeds from one value: backward is 0.8x and running 2.2x, so Abe's 260 gives
        /// 208 backward and 572 running. Jump velocity and gravity are the same for all eight.
        /// Close LP and LK reuse the standing LP and LK, every jump punch is JumpPunch, and upward
        /// jump kicks reuse jLK and jHK.
        /// </summary>
        public static CharacterStats Stats(CharacterType c, A idle, float speed, A LP, A HP, A LK, A HK, A crLP, A crHP, A crLK, A crHK, A clHP, A clHK, A jLK, A jHK, A dfLK, A midHit)
        {
            return new CharacterStats
            {
                character = c, forwardSpeed = speed, backwardSpeed = speed * 0.8f, jumpVelY = 850, runSpeed = speed * 2.2f, gravity = 1800,
                idle = idle, LP = LP, HP = HP, LK = LK, HK = HK, crLP = crLP, crHP = crHP, crLK = crLK, crHK = crHK,
                clLP = LP, clHP = clHP, clLK = LK, clHK = clHK,
                jLP = A.JumpPunch, jHP = A.JumpPunch, jLK = jLK, jHK = jHK, jUpLP = A.JumpPunch, jUpHP = A.JumpPunch, jUpLK = jLK, jUpHK = jHK,
                dfLK = dfLK, midHit = midHit
            };
        }

        public override void SetStats()
        {
            // Type tests run in a fixed order; any Builtin that is none of the first seven, Jill
            // included, gets Jill's stats.
            CharacterStats s = this is Abe ? Abe.GetCharStats() : this is Jeffy ? Jeffy.GetCharStats() : this is Li ? Li.GetCharStats() : this is Punk ? Punk.GetCharStats()
                : this is Alien ? Alien.GetCharStats() : this is Boxer ? Boxer.GetCharStats() : this is Cyndi ? Cyndi.GetCharStats() : Jill.GetCharStats();
            // The id is 100 plus the character's enum value.
            SetBuiltin(100 + (int)s.character, s);
        }
    }

    class Abe : Builtin
    {
        public Abe(Player p, Vector2 pos) : base(p, pos, SpecialMoves.Fireball, SpecialMoves.RisingUppercut, Ultimates.SuperFireball, 25) { ai = new AIBrain_Abe(this); }
        public static CharacterStats GetCharStats() { return Stats(CharacterType.Abe, A.Stance_Mid, 260, A.Attack_Jab, A.Attack_Fierce, A.Attack_StandLowKick, A.Attack_Roundhouse, A.Attack_LowPunch, A.Attack_Uppercut, A.Attack_CrouchKick, A.Attack_Sweep, A.Attack_MidPunch, A.Attack_HighKick, A.JumpKick, A.JumpKick2, A.Attack_AdvStandLowKick, A.Attack_AxeKick); }
    }
    class Jeffy : Builtin
    {
        /// <summary>
        /// Jeffy keeps the generic AIBrain; at speed 200 it is the slowest of the eight, running at
        /// 440.
        /// </summary>
        public Jeffy(Player p, Vector2 pos) : base(p, pos, SpecialMoves.SuperThrow, SpecialMoves.ShoulderTackle, Ultimates.Stun, 10) { }
        public static CharacterStats GetCharStats() { return Stats(CharacterType.Jeffy, A.Stance_Low, 200, A.Attack_MidPunch, A.Attack_KaratePunch, A.Attack_StandLowKick, A.Attack_SideKick, A.Attack_LowPunch, A.Attack_Uppercut, A.Attack_CrouchKick, A.Attack_Sweep, A.Attack_Fierce, A.Attack_SoccerKick, A.JumpKick, A.Attack_DropKick, A.Attack_AdvStandLowKick, A.Attack_AxeKick); }
    }
    class Li : Builtin
    {
        public Li(Player p, Vector2 pos) : base(p, pos, SpecialMoves.RisingKicks, SpecialMoves.TornadoKick, Ultimates.ProjectileShield, 30) { }
        public static CharacterStats GetCharStats() { return Stats(CharacterType.Li, A.Idle_Li, 300, A.Attack_Jab, A.Attack_KungfuPunches, A.Attack_LightHighKick, A.Attack_HighKick, A.Attack_LowPunch, A.Attack_Uppercut, A.Attack_CrouchKick, A.Attack_ChunSweep, A.Attack_KaratePunch, A.Attack_SideKickHigh, A.JumpKick, A.Attack_WireJumpKick, A.Attack_AdvStandLowKick, A.Attack_AxeKick); }
    }
    class Punk : Builtin
    {
        /// <summary>
        /// Punk, like Li, Cyndi and Jill, keeps the generic AIBrain.
        /// </summary>
        public Punk(Player p, Vector2 pos) : base(p, pos, SpecialMoves.BallCharge, SpecialMoves.DivingKick, Ultimates.GroundStomp, 20) { }
        public static CharacterStats GetCharStats() { return Stats(CharacterType.Punk, A.Idle_Sid, 280, A.Attack_Jab, A.Attack_MidPunchFar, A.Attack_StandLowKick, A.Attack_SoccerKick, A.Attack_LowPunch, A.Attack_Uppercut, A.Attack_CrouchKick, A.Attack_SlideSweep, A.Attack_Fierce, A.Attack_Roundhouse, A.JumpKick, A.Attack_DropKickLight, A.Attack_AdvStandLowKick, A.Attack_AxeKick); }
    }
    class Alien : Builtin
    {
        public Alien(Player p, Vector2 pos) : base(p, pos, SpecialMoves.TwinOrbs, SpecialMoves.TeleportKick, Ultimates.Invincible, 40) { ai = new AIBrain_Alien(this); }
        public static CharacterStats GetCharStats() { return Stats(CharacterType.Alien, A.Stance_Mid, 240, A.Attack_Jab, A.Attack_Fierce, A.Attack_LightHighKick, A.Attack_SideKick, A.Attack_LowPunch, A.Attack_Uppercut, A.Attack_CrouchKick, A.Attack_Sweep, A.Attack_KaratePunch, A.Attack_HighKick, A.JumpKick, A.JumpKick2, A.Attack_AdvStandLowKick, A.Attack_AxeKick); }
    }
    class Boxer : Builtin
    {
        public Boxer(Player p, Vector2 pos) : base(p, pos, SpecialMoves.PunchCombo, SpecialMoves.Headbutt, Ultimates.PounceStrike, 15) { ai = new AIBrain_Boxer(this); }
        /// <summary>
        /// Boxer's light jump kick slot holds JumpPunch, so both its straight and upward light jump
        /// kicks play a punch.
        /// </summary>
        public static CharacterStats GetCharStats() { return Stats(CharacterType.Boxer, A.Idle_Mike, 250, A.Attack_Jab, A.Attack_Fierce, A.Attack_StandLowKick, A.Attack_KaratePunch, A.Attack_LowPunch, A.Attack_Uppercut, A.Attack_CrouchKick, A.Attack_Sweep, A.Attack_MidPunch, A.Attack_MidPunchFar, A.JumpPunch, A.JumpKick2, A.Attack_AdvStandLowKick, A.Attack_AxeKick); }
    }
    class Cyndi : Builtin
    {
        public Cyndi(Player p, Vector2 pos) : base(p, pos, SpecialMoves.NinjaStar, SpecialMoves.FlyingKick, Ultimates.ComboMaker, 35) { }
        /// <summary>
        /// At 320 Cyndi is the fastest of the eight, running at 704.
        /// </summary>
        public static CharacterStats GetCharStats() { return Stats(CharacterType.Cyndi, A.Idle_Cyndi, 320, A.Attack_Jab, A.Attack_MidPunch, A.Attack_LightHighKick, A.Attack_Roundhouse, A.Attack_LowPunch, A.Attack_Uppercut, A.Attack_CrouchKick, A.Attack_ChunSweep, A.Attack_KaratePunch, A.Attack_HighKick, A.JumpKick, A.Attack_DropKickLight, A.Attack_AdvStandLowKick, A.Attack_AxeKick); }
    }
    class Jill : Builtin
    {
        public Jill(Player p, Vector2 pos) : base(p, pos, SpecialMoves.FreezeBall, SpecialMoves.AirFireball, Ultimates.MeteorShower, 35) { }
        /// <summary>
        /// Jill shares Cyndi's idle animation and Punk's speed of 280.
        /// </summary>
        public static CharacterStats GetCharStats() { return Stats(CharacterType.Jill, A.Idle_Cyndi, 280, A.Attack_Jab, A.Attack_Fierce, A.Attack_LightHighKick, A.Attack_SideKickHigh, A.Attack_LowPunch, A.Attack_Uppercut, A.Attack_CrouchKick, A.Attack_Sweep, A.Attack_MidPunch, A.Attack_Roundhouse, A.JumpKick, A.JumpKick2, A.Attack_AdvStandLowKick, A.Attack_AxeKick); }
    }
}
