/*
 * Defines the special and ultimate moves as static tables. Each entry pairs a directional motion
 * and attack button with light and heavy animations, a move category, a sound and, for ultimates,
 * a cooldown. Players pick moves by index into the moves table, and IsDupeInputs compares the
 * motions of a player's two picks. InputString turns a move's motion into menu text, mirroring
 * forward and backward to screen sides according to facing.
 */
using AvatarFighter;

namespace MyFightEngine
{
    public class SpecialMove
    {
        /// <summary>
        /// Short aliases keep the tables readable; F and B are relative to facing, since
        /// InputString mirrors them by direction.
        /// </summary>
        const Inputs D = Inputs.Down, DF = Inputs.DownForward, F = Inputs.Forward, DB = Inputs.DownBackward, B = Inputs.Backward, U = Inputs.Up;
        const AttackButton P = AttackButton.Punch, K = AttackButton.Kick;
        /// <summary>
        /// Shared motion sequences in input order: QCF is down, down-forward, forward, and DP
        /// starts with forward. CHB and CHD begin with a held direction, which is what IsCharge
        /// detects.
        /// </summary>
        static readonly Inputs[] QCF = { D, DF, F }, QCB = { D, DB, B }, DP = { F, D, DF }, HCF = { B, DB, D, DF, F }, CHB = { Inputs.ANY_Backward, F }, CHD = { Inputs.ANY_Down, U };

        /// <summary>
        /// Entry order matters because a player's specialA and specialB are indices into this
        /// array. Several entries share a motion; Fireball, Diving Kick and Ninja Star all use QCF.
        /// </summary>
        public static SpecialMove[] moves = new SpecialMove[]
        {
            new SpecialMove("Rising Uppercut", DP, P, AnimationType.Special_DragonPunch, AnimationType.Special_DragonPunchHigh, SpecialType.Default, Sounds.Attack),
            new SpecialMove("Fireball", QCF, P, AnimationType.Special_FireballSlow, AnimationType.Special_Fireball, SpecialType.Fireball, Sounds.Flame),
            new SpecialMove("Diving Kick", QCF, K, AnimationType.Special_DivingKick, AnimationType.Special_DivingKickLong, SpecialType.InAir, Sounds.Attack),
            new SpecialMove("Shadow Kick", QCB, K, AnimationType.Special_ShadowKick, AnimationType.Special_ShadowKickHigh, SpecialType.Default, Sounds.Attack),
            new SpecialMove("Super Throw", HCF, P, AnimationType.Jeffy_SuperThrow, AnimationType.Jeffy_SuperThrow, SpecialType.Default, Sounds.Roar),
            new SpecialMove("Shoulder Tackle", CHB, P, AnimationType.Jeffy_ShoulderChargeLight, AnimationType.Jeffy_ShoulderCharge, SpecialType.Dashing, Sounds.BillCharge),
            new SpecialMove("Punch Combo", CHB, P, AnimationType.Special_PunchCombo, AnimationType.Special_PunchComboLong, SpecialType.Dashing, Sounds.Attack),
            new SpecialMove("Headbutt", CHD, P, AnimationType.Special_Headbutt, AnimationType.Special_HeadbuttHeavy, SpecialType.Default, Sounds.Attack),
            new SpecialMove("Ninja Star", QCF, K, AnimationType.Special_NinjaStar, AnimationType.Special_NinjaStarHard, SpecialType.Fireball, Sounds.NinjaStar),
            new SpecialMove("Rolling Kick", HCF, K, AnimationType.Special_YangKickLight, AnimationType.Special_YangKick, SpecialType.Dashing, Sounds.Attack),
            new SpecialMove("Teleport Kick", QCB, K, AnimationType.Special_TeleportKickFake, AnimationType.Special_TeleportKick, SpecialType.Default, Sounds.Laser),
            new SpecialMove("Twin Orbs", QCB, P, AnimationType.Alien_TwinBallUp, AnimationType.Alien_TwinBall, SpecialType.Fireball, Sounds.AlienBall),
            new SpecialMove("Rising Kicks", DP, K, AnimationType.Special_WireKickLight, AnimationType.Special_WireKick, SpecialType.Default, Sounds.Attack),
            new SpecialMove("Ball Charge", CHB, K, AnimationType.Special_BallLight, AnimationType.Special_Ball, SpecialType.Dashing, Sounds.Roar),
            new SpecialMove("Air Fireball", QCF, P, AnimationType.Special_AirFireballSlow, AnimationType.Special_AirFireballFast, SpecialType.InAir, Sounds.Flame),
            new SpecialMove("Tornado Kick", QCB, K, AnimationType.Special_TornadoKickLight, AnimationType.Special_TornadoKickHeavy, SpecialType.Both, Sounds.Swoosh),
            new SpecialMove("Meteor", HCF, P, AnimationType.Special_MeteorSlow, AnimationType.Special_Meteor, SpecialType.Fireball, Sounds.Explosion),
            new SpecialMove("Flying Kick", CHD, K, AnimationType.Special_FlyingKickLow, AnimationType.Special_FlyingKick, SpecialType.Default, Sounds.Attack),
            new SpecialMove("Freeze Ball", QCB, P, AnimationType.Special_FreezeSlow, AnimationType.Special_Freeze, SpecialType.Fireball, Sounds.Laser),
            new SpecialMove("Kunai", QCB, P, AnimationType.Special_Kunai, AnimationType.Special_KunaiHeavy, SpecialType.Both, Sounds.NinjaStar),
        };

        /// <summary>
        /// The ultimate motion is QCF performed twice in a row.
        /// </summary>
        static readonly Inputs[] ULT = { D, DF, F, D, DF, F };
        /// <summary>
        /// Every ultimate uses the double QCF with punch and gives the same animation for light and
        /// heavy; the last argument is its cooldown, from 30 to 40.
        /// </summary>
        public static SpecialMove[] ultimates = new SpecialMove[]
        {
            new SpecialMove("Super Fireball", ULT, P, AnimationType.Ultimate_Abe, AnimationType.Ultimate_Abe, SpecialType.Ultimate, Sounds.UltFlame, 30),
            new SpecialMove("Stun", ULT, P, AnimationType.Ultimate_Jeffy, AnimationType.Ultimate_Jeffy, SpecialType.Ultimate, Sounds.Ultimate, 30),
            new SpecialMove("Pounce Strike", ULT, P, AnimationType.Ultimate_Boxer, AnimationType.Ultimate_Boxer, SpecialType.Ultimate, Sounds.Ultimate, 30),
            new SpecialMove("Projectile Shield", ULT, P, AnimationType.Ultimate_Li, AnimationType.Ultimate_Li, SpecialType.Ultimate, Sounds.Ultimate, 35),
            new SpecialMove("Invincible", ULT, P, AnimationType.Ultimate_Alien, AnimationType.Ultimate_Alien, SpecialType.Ultimate, Sounds.Ultimate, 40),
            new SpecialMove("Combo Maker", ULT, P, AnimationType.Ultimate_SomeGirl, AnimationType.Ultimate_SomeGirl, SpecialType.Ultimate, Sounds.Ultimate, 30),
            new SpecialMove("Meteor Shower", ULT, P, AnimationType.Ultimate_Meteor, AnimationType.Ultimate_Meteor, SpecialType.Ultimate, Sounds.Explosion, 35),
            new SpecialMove("Ground Stomp", ULT, P, AnimationType.Ultimate_Stomp, AnimationType.Ultimate_Stomp, SpecialType.Ultimate, Sounds.Ultimate, 30),
        };

        public string name;
        /// <summary>
        /// Directions in the order they must be entered, referencing the shared static arrays above
        /// rather than copies of them.
        /// </summary>
        public Inputs[] motion;
        public AttackButton button;
        /// <summary>
        /// Animations for the light and heavy versions; ultimates set both to the same value.
        /// </summary>
        public AnimationType animLight, animHeavy;
        public SpecialType type;
        public Sounds sfx = SFX.NULL;
        /// <summary>
        /// Zero for ordinary moves, because the optional constructor parameter defaults to 0.
        /// </summary>
        public float ultCooldown;

        public SpecialMove(string name, Inputs[] motion, AttackButton button, AnimationType light, AnimationType heavy, SpecialType type, Sounds sfx, float ultCooldown = 0)
        {
            this.name = name;
            this.motion = motion;
            this.button = button;
            animLight = light;
            animHeavy = heavy;
            this.type = type;
            this.sfx = sfx;
            this.ultCooldown = ultCooldown;
        }

        /// <summary>
        /// Copies a move but replaces its button, reusing the same motion array instance.
        /// </summary>
        public SpecialMove(SpecialMove src, AttackButton button)
            : this(src.name, src.motion, button, src.animLight, src.animHeavy, src.type, src.sfx, src.ultCooldown)
        {
        }

        /// <summary>
        /// Only the first direction is checked: a move counts as charge when it begins with
        /// any-backward or any-down, as CHB and CHD do.
        /// </summary>
        public bool IsCharge { get { return motion[0] == Inputs.ANY_Backward || motion[0] == Inputs.ANY_Down; } }

        /// <summary>
        /// True when the player's two chosen moves need the same motion, compared element by
        /// element with the button ignored. For example, indices 1 and 2 (Fireball and Diving Kick)
        /// both use QCF, so the result is true.
        /// </summary>
        public static bool IsDupeInputs(Player p)
        {
            return System.Linq.Enumerable.SequenceEqual(moves[p.specialA].motion, moves[p.specialB].motion);
        }

        /// <summary>
        /// Indexed by each Inputs value's integer, so entry order must follow the enum's numbering;
        /// F and B are later mirrored to screen sides.
        /// </summary>
        static readonly string[] names = { "", "U", "UF", "F", "DF", "D", "DB", "B", "UB", "D", "B", "F", "U" };

        // motion and button as the menus show it; dir 1 = facing right
        public string InputString(bool withButton = true, int dir = 1)
        {
            // Charge moves get this prefix so the menu shows that the first direction is held.
            string s = IsCharge ? "HOLD " : "";
            for (int i = 0; i < motion.Length; i++)
            {
                string n = names[(int)motion[i]];
                // Maps forward and backward to screen sides. Facing right, DF becomes DR and B
                // becomes L; facing left they swap, so DP reads L D DL, while U and D pass through
                // unchanged.
                n = dir == 1 ? n.Replace('F', 'R').Replace('B', 'L') : n.Replace('F', 'L').Replace('B', 'R');
                s += (i > 0 ? " " : "") + n;
            }
            if (withButton)
                s += button == AttackButton.Punch ? " + P" : " + K";
            return s;
        }
    }
}
