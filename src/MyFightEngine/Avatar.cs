/*
 * Simulates one fighter in a FightEngine bout. It holds position, velocity, health, countdowns and
 * the current animation, and reads either the player's input or the AI's each frame. Update ticks
 * the countdowns, turns to face the enemy and records the held direction in a short history. It
 * then lets HandleInput choose an ultimate, special, throw, normal, jump, dash, block or walk,
 * integrates motion, and advances the animation, whose end hands off to AnimEnded. ReceiveHit
 * resolves an incoming attack into a block or a hit reaction. Projectile both reports and spawns
 * projectiles. Clone and CopyFrom snapshot the fight state.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using AvatarFighter;
using MyInput;

namespace MyFightEngine
{
    public abstract class Avatar
    {
        public const float MinAvatarHeight = 1.4120882f;
        /// <summary>
        /// TECH_WINDOW is the number of seconds after a grab during which the thrown fighter can
        /// break the throw.
        /// </summary>
        const float TECH_WINDOW = 0.3f, MIN_DIST = 100;
        /// <summary>
        /// Standing box relative to the feet: 100 wide and 300 tall, centred on x and extending
        /// upward, since negative y is up.
        /// </summary>
        static readonly Rectangle standBox = new Rectangle(-50, -300, 100, 300);

        /// <summary>
        /// When set, SetBuiltin reuses this avatar object instead of building a new one and points
        /// it at the new fighter.
        /// </summary>
        public static XboxAvatar recycleXboxAvatar;
        public AIBrain ai;
        public SpecialMoves[] specials = { SpecialMoves.Fireball, SpecialMoves.RisingUppercut };
        public Ultimates ultimateType;
        /// <summary>
        /// Seconds before the ultimate can be used again.
        /// </summary>
        public float ULT_COOLDOWN = 30;
        public XboxAvatar xboxAvatar;
        public Player player;
        public int voicePitch = 25;
        public CharacterStats stats;
        public FightEngine engine;
        public Avatar enemy;
        public int idx;
        /// <summary>
        /// When true, input comes from cpuInput, which the AI fills each frame, instead of the
        /// player's pad.
        /// </summary>
        public bool cpu;

        // fight state (copied by CopyFrom)
        public MyAnimation animation;
        public Vector2 _position, velocity;
        public int direction = 1;
        /// <summary>
        /// timer counts seconds in the current animation and is reset by SetAnim. ultCooldown,
        /// stun, shield and invincible drop by dt on every Update and are in effect while positive.
        /// </summary>
        public float Health = 100, timer, wobble, ultCooldown, stun, shield, invincible;
        public bool BUTTON_BLOCK, landed, jumping, airAttacked, wantBlock, crouchHeld;
        public ComboInfo combo;
        /// <summary>
        /// CPU input buffers. cpuPrev holds last frame's buttons, so fresh presses can be told from
        /// held ones.
        /// </summary>
        public Input cpuInput = new Input((PlayerIndex)(-1)), cpuPrev = new Input((PlayerIndex)(-1));
        /// <summary>
        /// Input history holds up to 12 runs of one direction, oldest first. histLen gives each
        /// run's length in frames, and histCount is how many slots are in use.
        /// </summary>
        Inputs[] histDir = new Inputs[12];
        int[] histLen = new int[12];
        int histCount;

        public Avatar(Player player, Vector2 pos)
        {
            this.player = player;
            _position = pos;
            SetStats();
            // SetStats runs first because the opening animation needs stats.idle.
            animation = new MyAnimation(stats.idle);
        }

        public virtual void SetStats()
        {
        }

        // a built-in fighter: its own fixed look and its move set
        protected void SetBuiltin(int look, CharacterStats s)
        {
            // The bytes come from a Random seeded with look, so a given look value always yields
            // the same avatar description.
            byte[] d = new byte[1021];
            new Random(look).NextBytes(d);
            if (recycleXboxAvatar != null)
            {
                xboxAvatar = recycleXboxAvatar;
                xboxAvatar.avatar = this;
            }
            else
                xboxAvatar = new XboxAvatar(new AvatarDescription(d), this);
            stats = s;
        }

        public Avatar Clone()
        {
            // MemberwiseClone shares reference fields, so the history arrays and CPU inputs are
            // replaced with fresh ones before CopyFrom fills them. Without that, the clone and its
            // source would change each other's state.
            Avatar a = (Avatar)MemberwiseClone();
            a.histDir = new Inputs[12];
            a.histLen = new int[12];
            a.cpuInput = new Input((PlayerIndex)(-1));
            a.cpuPrev = new Input((PlayerIndex)(-1));
            a.CopyFrom(this);
            return a;
        }

        public void CopyFrom(Avatar s)
        {
            // The animation is copied into a new object rather than shared. Setup fields such as
            // stats, engine, enemy and ai are left as they are.
            animation = new MyAnimation(s.animation);
            _position = s._position; velocity = s.velocity; direction = s.direction;
            Health = s.Health; timer = s.timer; wobble = s.wobble; ultCooldown = s.ultCooldown;
            stun = s.stun; shield = s.shield; invincible = s.invincible;
            BUTTON_BLOCK = s.BUTTON_BLOCK; landed = s.landed; jumping = s.jumping; airAttacked = s.airAttacked;
            wantBlock = s.wantBlock; crouchHeld = s.crouchHeld; combo = s.combo;
            cpuInput.CopyFrom(s.cpuInput); cpuPrev.CopyFrom(s.cpuPrev);
            Array.Copy(s.histDir, histDir, 12); Array.Copy(s.histLen, histLen, 12); histCount = s.histCount;
        }

        #region queries
        public Avatar Enemy { get { return enemy; } }
        public AnimationType AnimationType { get { return animation.type; } }
        public Vector2 Position { get { return _position; } }
        public float Xdist { get { return Math.Abs(enemy._position.X - _position.X); } }
        public float Ydist { get { return Math.Abs(enemy._position.Y - _position.Y); } }
        /// <summary>
        /// All input queries go through this property, so a CPU fighter reads cpuInput and a human
        /// reads the player's input.
        /// </summary>
        public Input Input { get { return cpu ? cpuInput : player.Input; } }
        public Input PrevInput { get { return cpu ? cpuPrev : player.PrevInput; } }
        /// <summary>
        /// Forward is toward the facing direction: RIGHT when direction is 1, LEFT otherwise.
        /// </summary>
        public int FORWARD { get { return direction == 1 ? Input.RIGHT : Input.LEFT; } }
        public int BACKWARD { get { return direction == 1 ? Input.LEFT : Input.RIGHT; } }
        public int BUTTON_HEAVY_KICK { get { return player.HK; } }
        public int BUTTON_HEAVY_PUNCH { get { return player.HP; } }

        Rectangle ToWorld(Rectangle r)
        {
            // A box with zero width or height means there is no box in this frame.
            if (r.Width == 0 || r.Height == 0)
                return Rectangle.Empty;
            // Boxes are authored facing right, and facing left mirrors them about the feet. For
            // example, a box at X 20 with width 60 at position 300 spans 320..380 facing right,
            // and 220..280 facing left (300 - 80).
            return new Rectangle((int)_position.X + (direction == 1 ? r.X : -r.Right), (int)_position.Y + r.Y, r.Width, r.Height);
        }
        /// <summary>
        /// Invincibility empties both collision boxes.
        /// </summary>
        public Rectangle Collision { get { return invincible > 0 ? Rectangle.Empty : ToWorld(animation.Collision); } }
        public Rectangle Collision2 { get { return invincible > 0 ? Rectangle.Empty : ToWorld(animation.Collision2); } }
        public Rectangle HitArea { get { return ToWorld(animation.HitArea); } }
        public Rectangle DefaultCollision { get { return ToWorld(standBox); } }
        public bool HasCollision { get { return Collision != Rectangle.Empty || Collision2 != Rectangle.Empty; } }

        public bool Dead { get { return Health <= 0; } }
        /// <summary>
        /// Above ground level (y below 0) counts as airborne. An upward velocity counts too, so the
        /// frame a jump starts is already airborne.
        /// </summary>
        public bool IsAirbourne { get { return _position.Y < 0 || velocity.Y < 0; } }
        public bool IsJumping { get { return jumping; } }
        public bool IsFalling { get { return AnimationType == AnimationType.Fall || AnimationType == AnimationType.FallQuickRise || AnimationType == AnimationType.Hit_InAir; } }
        /// <summary>
        /// Relies on enum order: every value from Hit_SuperThrown to Hit_Frozen counts as hurt.
        /// </summary>
        public bool IsHurt { get { return AnimationType >= AnimationType.Hit_SuperThrown && AnimationType <= AnimationType.Hit_Frozen; } }
        public bool IsThrown { get { return AnimationType == AnimationType.Hit_Thrown || AnimationType == AnimationType.Hit_SuperThrown; } }
        public bool IsBlocking { get { return AnimationType == AnimationType.Block_High || AnimationType == AnimationType.Block_Low; } }
        public bool IsCrouching
        {
            get
            {
                AnimationType t = AnimationType;
                return t == AnimationType.Crouch || t == AnimationType.Block_Low || t == AnimationType.Hit_Crouch || t == AnimationType.Hit_Crouch_Short
                    || t == stats.crLP || t == stats.crLK || t == stats.crHP || t == stats.crHK;
            }
        }
        public static bool IsNormal(AnimationType t)
        {
            // Normals are two contiguous enum ranges, so a normal attack counts only if its value
            // lies inside one of them.
            return (t >= AnimationType.Attack_CrouchKick && t <= AnimationType.Attack_WireJumpKick) || (t >= AnimationType.JumpKick && t <= AnimationType.JumpPunch);
        }
        public bool IsAttacking
        {
            get
            {
                AnimationType t = AnimationType;
                // Specials are the values strictly between Special_START and Special_END.
                return IsNormal(t) || (t > AnimationType.Special_START && t < AnimationType.Special_END) || t == AnimationType.Throw || t == AnimationType.SuperThrow;
            }
        }
        public bool IsLowAttack
        {
            get
            {
                switch (AnimationType)
                {
                    case AnimationType.Attack_CrouchKick: case AnimationType.Attack_Sweep: case AnimationType.Attack_SlideSweep:
                    case AnimationType.Attack_ChunSweep: case AnimationType.Attack_AdvStandLowKick: case AnimationType.Special_ShadowKick:
                        return true;
                }
                return false;
            }
        }
        static bool IsOverhead(AnimationType t)
        {
            return t == AnimationType.Attack_AxeKick || t == AnimationType.Attack_SoccerKick || t == AnimationType.Attack_DropKick || t == AnimationType.Attack_DropKickLight
                || t == AnimationType.Attack_WireJumpKick || (t >= AnimationType.JumpKick && t <= AnimationType.JumpPunch)
                || t == AnimationType.Special_DivingKick || t == AnimationType.Special_DivingKickLong;
        }
        public bool IsMultiHit
        {
            get
            {
                switch (AnimationType)
                {
                    case AnimationType.Attack_KungfuPunches: case AnimationType.Special_PunchCombo: case AnimationType.Special_PunchComboLong:
                    case AnimationType.Special_TornadoKickLight: case AnimationType.Special_TornadoKickHeavy: case AnimationType.Special_Ball:
                    case AnimationType.Special_BallLight: case AnimationType.Special_YangKick: case AnimationType.Special_YangKickLight:
                    case AnimationType.Ultimate_SomeGirl: case AnimationType.Ultimate_Boxer: case AnimationType.Special_WireKick:
                        return true;
                }
                return false;
            }
        }
        public bool FireballAnim { get { return Projectile(AnimationType, false); } }
        bool IsNeutral
        {
            get
            {
                AnimationType t = AnimationType;
                // These are the states from which a new action may start: idle, walking,
                // crouching, stances, the idle variants, a forward dash, landing, and a block
                // whose stun has run out.
                return t == stats.idle || t == AnimationType.MoveForward || t == AnimationType.MoveBackward || t == AnimationType.Crouch
                    || t == AnimationType.Stance_Mid || t == AnimationType.Stance_Low || (t >= AnimationType.Idle_Mike && t <= AnimationType.Idle_Li)
                    || t == AnimationType.DashForward || t == AnimationType.JumpLanded || (IsBlocking && stun <= 0);
            }
        }
        /// <summary>
        /// Without an engine the fighter is treated as always fighting.
        /// </summary>
        bool Fighting { get { return engine == null || engine.gameState == FightState.Fighting; } }
        public bool CanAttack { get { return !IsAirbourne && IsNeutral && !Dead && Fighting; } }
        public bool CanJump { get { return CanAttack; } }
        public bool CanBlock { get { return !IsAirbourne && (IsNeutral || IsBlocking) && !Dead; } }
        public bool CanJumpAttack { get { return jumping && !airAttacked && !IsAttacking && Fighting; } }
        /// <summary>
        /// A grounded normal that has connected can be cancelled into a special, the ultimate, or a
        /// different normal.
        /// </summary>
        bool Cancelable { get { return IsNormal(AnimationType) && animation.Connected && !IsAirbourne; } }
        public bool CanCombo(AnimationType next) { return Cancelable && next != AnimationType; }

        public Fireball OwnFireball { get { return FindFireball(true); } }
        public Fireball EnemyFireball { get { return FindFireball(false); } }
        Fireball FindFireball(bool own)
        {
            if (engine != null)
                foreach (Fireball f in engine.fireballs)
                    if ((f.owner == idx) == own)
                        return f;
            return null;
        }

        public bool CanSpecial(SpecialMove move)
        {
            // Only one own fireball may exist at a time.
            if (move.type == SpecialType.Fireball && OwnFireball != null)
                return false;
            // Air specials, and dual-use specials while airborne, follow the jump-attack rule.
            // Ground specials need neutral or a cancel.
            if (move.type == SpecialType.InAir || (move.type == SpecialType.Both && IsAirbourne))
                return CanJumpAttack;
            return CanAttack || Cancelable;
        }

        public bool CanFireBall()
        {
            foreach (SpecialMove m in GetSpecials)
                if (m.type == SpecialType.Fireball)
                    return CanAttack && OwnFireball == null;
            return false;
        }

        public SpecialMove[] GetSpecials
        {
            get
            {
                SpecialMove a = SpecialMove.moves[(int)specials[0]], b = SpecialMove.moves[(int)specials[1]];
                // When both specials share a motion, the first is bound to punch and the second to
                // kick so both stay reachable. Each call builds a new array.
                if (System.Linq.Enumerable.SequenceEqual(a.motion, b.motion))
                    return new SpecialMove[] { new SpecialMove(a, AttackButton.Punch), new SpecialMove(b, AttackButton.Kick) };
                return new SpecialMove[] { a, b };
            }
        }
        #endregion

        public void ActivateUlt()
        {
            // The ultimate needs its cooldown finished, and the fighter must be neutral or in a
            // cancelable normal.
            if (ultCooldown > 0 || !(CanAttack || Cancelable))
                return;
            SpecialMove u = SpecialMove.ultimates[(int)ultimateType];
            ultCooldown = ULT_COOLDOWN;
            PlayAnimation(u.animHeavy);
            Sound.Play(u.sfx);
            // The particle appears 150 px above the feet.
            engine.TriggerParticle(ParticleType.Magic, _position + new Vector2(0, -150));
        }

        // sets the animation only
        void SetAnim(AnimationType type)
        {
            // Replaces the animation and restarts timer without PlayAnimation's side effects
            // (velocity, sounds, flags). Hit reactions, blocks and falls use this path.
            animation = new MyAnimation(type);
            timer = 0;
            if (xboxAvatar != null)
                xboxAvatar.PlayOtherAnimation(type);
        }

        void Keep(AnimationType type)
        {
            // Restarts only on a change, so a held input does not reset a walk, crouch or block
            // every frame.
            if (AnimationType != type)
                PlayAnimation(type);
        }

        public void PlayAnimation(AnimationType type)
        {
            SetAnim(type);
            float d = direction;
            switch (type)
            {
                case AnimationType.JumpUp:
                case AnimationType.JumpForward:
                case AnimationType.JumpBackward:
                    // Side jumps move at 1.3 times walking speed, forward or away from the facing.
                    // For example, facing left with forwardSpeed 200, JumpForward gives x velocity
                    // -260. The upward speed is negative.
                    velocity = new Vector2(type == AnimationType.JumpUp ? 0 : (type == AnimationType.JumpForward ? d : -d) * stats.forwardSpeed * 1.3f, -stats.jumpVelY);
                    jumping = true;
                    airAttacked = false;
                    Sound.Play(Sounds.Jump);
                    break;
                // Moving specials set a fixed launch velocity scaled by facing; negative y rises,
                // positive y dives.
                case AnimationType.Special_DragonPunch: velocity = new Vector2(d * 150, -650); break;
                case AnimationType.Special_DragonPunchHigh: velocity = new Vector2(d * 200, -850); break;
                case AnimationType.Special_WireKickLight: velocity = new Vector2(d * 150, -600); break;
                case AnimationType.Special_WireKick: velocity = new Vector2(d * 200, -800); break;
                case AnimationType.Special_DivingKick: velocity = new Vector2(d * 450, 600); break;
                case AnimationType.Special_DivingKickLong: velocity = new Vector2(d * 650, 500); break;
                case AnimationType.Special_Headbutt: velocity = new Vector2(d * 300, -300); break;
                case AnimationType.Special_HeadbuttHeavy: velocity = new Vector2(d * 400, -450); break;
                case AnimationType.Special_FlyingKickLow: velocity = new Vector2(d * 600, -250); break;
                case AnimationType.Special_FlyingKick: velocity = new Vector2(d * 700, -380); break;
                case AnimationType.Special_TornadoKickLight: velocity = new Vector2(d * 200, -250); break;
                case AnimationType.Special_TornadoKickHeavy: velocity = new Vector2(d * 300, -350); break;
                case AnimationType.Special_TeleportKick:
                    if (enemy != null)
                        _position.X = MathHelper.Clamp(enemy._position.X - d * 130, FightEngine.AVA_MIN_X, FightEngine.AVA_MAX_X);
                    engine.TriggerParticle(ParticleType.Teleport, _position);
                    break;
                case AnimationType.Ultimate_Li: shield = 8; break;
                case AnimationType.Ultimate_Alien: invincible = 6; break;
            }
            // Starting any attack makes the enemy's AI decide again, and an attack begun in the
            // air uses up the air attack.
            if (IsAttacking)
            {
                if (IsNormal(type))
                    Sound.Play(animation.AnimFrameLength > 8 ? Sounds.WooshHeavy : Sounds.WooshLight);
                if (enemy != null && enemy.ai != null)
                    enemy.ai.madeDecision = false;
                if (IsAirbourne)
                    airAttacked = true;
            }
        }

        public void UpdateAnim(GameTime gameTime)
        {
            // animation.Update returns false once the animation has finished, which hands off to
            // AnimEnded.
            if (!animation.Update(gameTime.ElapsedGameTime))
                AnimEnded();
        }

        // forward speed kept on the ground while the animation runs
        float Lunge(AnimationType t)
        {
            // Values are px/s in the facing direction, and negative values move backward. 0 lets
            // ground friction slow the fighter.
            switch (t)
            {
                case AnimationType.MoveForward: return stats.forwardSpeed;
                case AnimationType.MoveBackward: return -stats.backwardSpeed;
                case AnimationType.DashForward: return stats.runSpeed;
                case AnimationType.DashBackward: return -stats.runSpeed;
                case AnimationType.Jeffy_ShoulderChargeLight: case AnimationType.Special_BallLight: return 600;
                case AnimationType.Jeffy_ShoulderCharge: case AnimationType.Special_Ball: case AnimationType.Ultimate_Boxer: return 850;
                case AnimationType.Special_PunchCombo: case AnimationType.Ultimate_SomeGirl: return 200;
                case AnimationType.Special_PunchComboLong: return 300;
                case AnimationType.Special_YangKickLight: case AnimationType.Ultimate_Jeffy: return 450;
                case AnimationType.Special_YangKick: return 600;
                case AnimationType.Attack_SlideSweep: return 400;
            }
            return 0;
        }

        public void Update(GameTime gameTime)
        {
            float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;
            if (cpu)
            {
                // The CPU's last input becomes prev and all buttons are cleared before the AI
                // runs, so each frame's CPU buttons are set from scratch.
                cpuPrev.CopyFrom(cpuInput);
                Array.Clear(cpuInput.buttons, 0, cpuInput.buttons.Length);
                if (ai != null && Fighting && !Dead)
                    ai.Update(gameTime);
            }
            landed = false;
            timer += dt;
            // Countdowns may go below zero; the checks in this class compare them with 0.
            ultCooldown -= dt;
            stun -= dt;
            shield -= dt;
            invincible -= dt;
            // Turns to face the enemy only when neutral and grounded, so attacks and jumps keep
            // their facing. At equal X the old facing stays.
            if (IsNeutral && !IsAirbourne && enemy._position.X != _position.X)
                direction = enemy._position.X > _position.X ? 1 : -1;
            Input inp = Input, prev = PrevInput;
            // The direction is recorded every frame, even when input is ignored, so a motion can
            // begin during an attack or a reaction.
            PushHistory(CurrentDir(inp));
            if (Fighting && !Dead)
                HandleInput(inp, prev);
            // BUTTON_BLOCK lasts one frame: HandleInput reads it into wantBlock and it is cleared
            // right after.
            BUTTON_BLOCK = false;
            // The combo record resets as soon as the fighter is free and on the ground.
            if (!IsHurt && !IsFalling && !IsBlocking && !IsAttacking && !IsAirbourne)
                combo = new ComboInfo();

            float s = Lunge(AnimationType);
            if (IsAirbourne)
            {
                // While airborne, gravity increases y velocity (downward), and reaching y 0 lands
                // the fighter.
                velocity.Y += stats.gravity * dt;
                _position += velocity * dt;
                if (_position.Y >= 0)
                    Land();
            }
            else
            {
                if (s != 0)
                    velocity.X = direction * s;
                else
                    velocity.X -= Math.Sign(velocity.X) * Math.Min(Math.Abs(velocity.X), 2500 * dt);
                _position.X += velocity.X * dt;
            }

            UpdateAnim(gameTime);
            // Holds an airborne fall on frame 17; Land later moves it on to frame 18.
            if (AnimationType == AnimationType.Fall && IsAirbourne && animation.CurrFrame > 17)
                animation.CurrFrame = 17;
            // Rolling attacks stop after a fixed time (0.9 s heavy, 0.6 s light), whatever the
            // animation's length.
            if ((AnimationType == AnimationType.Special_Ball || AnimationType == AnimationType.Special_BallLight) && timer > (AnimationType == AnimationType.Special_Ball ? 0.9f : 0.6f))
                Idle();
            // Projectiles spawn once, at frame 4 of a throwing animation; threwAttack stops
            // repeats.
            if (!animation.threwAttack && animation.CurrFrame >= 4 && Projectile(AnimationType, true))
                animation.threwAttack = true;
            xboxAvatar.Update(gameTime);
        }

        void Idle()
        {
            PlayAnimation(stats.idle);
        }

        /// <summary>
        /// Ends the air phase at ground level. A fall jumps to its ground frames and gets 0.5 s of
        /// stun, so AnimEnded does not get up at once. An animation flagged cancelOnLanding
        /// switches to JumpLanded and stops.
        /// </summary>
        void Land()
        {
            _position.Y = 0;
            velocity.Y = 0;
            landed = true;
            jumping = false;
            if (AnimationType == AnimationType.Fall)
            {
                if (animation.CurrFrame < 18)
                    animation.CurrFrame = 18;
                velocity.X = 0;
                stun = 0.5f;
                Sound.Play(Sounds.FallThud);
                engine.TriggerParticle(ParticleType.FallDust, _position);
            }
            else if (animation.cancelOnLanding)
            {
                PlayAnimation(AnimationType.JumpLanded);
                velocity.X = 0;
            }
        }

        void AnimEnded()
        {
            switch (AnimationType)
            {
                // A throw pays off at the end only if the enemy is still in a thrown state. It
                // deals 12 or 20 damage, knocks the enemy along the thrower's facing and turns
                // them to face the thrower.
                case AnimationType.Throw:
                case AnimationType.SuperThrow:
                    if (enemy.IsThrown)
                    {
                        enemy.Damage(AnimationType == AnimationType.Throw ? 12 : 20);
                        enemy.Knockdown(direction * 300, -450);
                        enemy.direction = -direction;
                    }
                    Idle();
                    return;
                // These return without changing the animation. A thrown fighter is released by the
                // thrower's Knockdown, a crouch is changed by HandleInput, and a jump waits for
                // Land.
                case AnimationType.Hit_Thrown:
                case AnimationType.Hit_SuperThrown:
                case AnimationType.Crouch:
                case AnimationType.JumpUp:
                case AnimationType.JumpForward:
                case AnimationType.JumpBackward:
                    return;
                case AnimationType.Hit_Stun:
                case AnimationType.Hit_Frozen:
                case AnimationType.Block_High:
                case AnimationType.Block_Low:
                    // Hit and block reactions last at least their stun time. A block animation is
                    // left for HandleInput to change, since IsNeutral accepts a block once stun is
                    // over.
                    if (stun <= 0 && !IsBlocking)
                        Idle();
                    return;
                case AnimationType.Fall:
                    // A fall waits for landing and its stun, then ends in Dead or GetUp.
                    if (IsAirbourne || stun > 0)
                        return;
                    if (Dead)
                        PlayAnimation(AnimationType.Dead);
                    else
                        PlayAnimation(AnimationType.GetUp);
                    return;
            }
            // Anything else goes back to idle on the ground. In the air it drops to the JumpUp
            // pose with the air attack used up.
            if (engine == null || !IsAirbourne)
                Idle();
            else
            {
                SetAnim(AnimationType.JumpUp);
                airAttacked = true;
            }
        }

        /// <summary>
        /// Maps held buttons to one of nine directions relative to facing. Up wins over down, and
        /// forward wins over back when both are held.
        /// </summary>
        static Inputs CurrentDir(Input inp, int fwd, int back)
        {
            bool f = inp.buttons[fwd], b = inp.buttons[back];
            if (inp.buttons[Input.UP])
                return f ? Inputs.UpForward : b ? Inputs.UpBackward : Inputs.Up;
            if (inp.buttons[Input.DOWN])
                return f ? Inputs.DownForward : b ? Inputs.DownBackward : Inputs.Down;
            return f ? Inputs.Forward : b ? Inputs.Backward : Inputs.None;
        }
        Inputs CurrentDir(Input inp) { return CurrentDir(inp, FORWARD, BACKWARD); }

        void PushHistory(Inputs dir)
        {
            // Holding the same direction as last frame lengthens the newest run. A new direction
            // is appended, dropping the oldest run when all 12 slots are full. For example, Down
            // for 5 frames then DownForward gives runs Down×5, DownForward×1.
            if (histCount > 0 && histDir[histCount - 1] == dir)
            {
                histLen[histCount - 1]++;
                return;
            }
            if (histCount == 12)
            {
                Array.Copy(histDir, 1, histDir, 0, 11);
                Array.Copy(histLen, 1, histLen, 0, 11);
                histCount--;
            }
            histDir[histCount] = dir;
            histLen[histCount++] = 1;
        }

        /// <summary>
        /// An ANY_ value accepts all three directions sharing that component, e.g. ANY_Down matches
        /// Down, DownForward and DownBackward.
        /// </summary>
        static bool Match(Inputs have, Inputs want)
        {
            switch (want)
            {
                case Inputs.ANY_Down: return have == Inputs.Down || have == Inputs.DownForward || have == Inputs.DownBackward;
                case Inputs.ANY_Backward: return have == Inputs.Backward || have == Inputs.DownBackward || have == Inputs.UpBackward;
                case Inputs.ANY_Forward: return have == Inputs.Forward || have == Inputs.DownForward || have == Inputs.UpForward;
                case Inputs.ANY_Up: return have == Inputs.Up || have == Inputs.UpForward || have == Inputs.UpBackward;
            }
            return have == want;
        }

        // the move's motion is in the recent input history (a charge needs 0.5 s held)
        public bool MotionDone(SpecialMove m)
        {
            // Walks the history backward, matching motion steps from last to first. The final step
            // must be the newest run, or the run just before a trailing neutral. frames counts
            // only older runs, and the search stops past 8 frames per step plus 6, so a 3-step
            // motion must fit within 30 frames. A charge's first step must cover 30 frames across
            // consecutive matching runs.
            int j = m.motion.Length - 1, frames = 0, window = 8 * m.motion.Length + 6;
            for (int i = histCount - 1; i >= 0 && frames <= window; i--)
            {
                bool last = j == m.motion.Length - 1;
                if (last && i < histCount - 1 && !(i == histCount - 2 && histDir[histCount - 1] == Inputs.None))
                    return false;
                if (Match(histDir[i], m.motion[j]))
                {
                    if (j == 0 && m.IsCharge)
                    {
                        int held = 0;
                        for (int k = i; k >= 0 && Match(histDir[k], m.motion[0]); k--)
                            held += histLen[k];
                        return held >= 30;
                    }
                    if (--j < 0)
                        return true;
                }
                if (i < histCount - 1)
                    frames += histLen[i];
            }
            return false;
        }

        /// <summary>
        /// A fresh press is down now and up last frame.
        /// </summary>
        static bool New(Input inp, Input prev, int b) { return inp.buttons[b] && !prev.buttons[b]; }

        void HandleInput(Input inp, Input prev)
        {
            bool fwd = inp.buttons[FORWARD], back = inp.buttons[BACKWARD];
            crouchHeld = inp.buttons[Input.DOWN];
            // Holding back, a one-frame BUTTON_BLOCK or the player's auto-block all mark the
            // fighter as willing to block.
            wantBlock = back || BUTTON_BLOCK || player.autoBlock;
            bool lp = New(inp, prev, player.LP), hp = New(inp, prev, player.HP), lk = New(inp, prev, player.LK), hk = New(inp, prev, player.HK);
            // A throw is LP and LK both held, with at least one of them pressed this frame.
            bool throwPress = (lp || lk) && inp.buttons[player.LP] && inp.buttons[player.LK];
            if (IsThrown)
            {
                // While thrown, the only action is a throw press within TECH_WINDOW seconds of the
                // grab, which asks the engine to cancel the throw.
                if (throwPress && timer < TECH_WINDOW)
                    engine.CancelThrow();
                return;
            }
            bool p = lp || hp, k = lk || hk;
            if (p || k)
            {
                SpecialMove u = SpecialMove.ultimates[(int)ultimateType];
                // On a button press the priority is: ultimate (punch only), specials, throw, both
                // heavies together, then a normal.
                if (ultCooldown <= 0 && p && MotionDone(u) && (CanAttack || Cancelable))
                {
                    ActivateUlt();
                    return;
                }
                SpecialMove[] sp = GetSpecials;
                // The special with the longer motion is tried first, so a motion that contains a
                // shorter one is not read as the shorter move.
                if (sp[1].motion.Length > sp[0].motion.Length)
                    sp = new SpecialMove[] { sp[1], sp[0] };
                foreach (SpecialMove m in sp)
                    if ((m.button == AttackButton.Punch ? p : k) && MotionDone(m) && CanSpecial(m))
                    {
                        // A heavy button gives the heavy version.
                        PlayAnimation(hp || hk ? m.animHeavy : m.animLight);
                        if (m.sfx != SFX.NULL)
                            Sound.Play(m.sfx);
                        return;
                    }
                // A throw can also replace a light punch or kick begun less than 0.1 s ago, so the
                // two buttons may be pressed a frame apart.
                if (throwPress && (CanAttack || (timer < 0.1f && (AnimationType == stats.LP || AnimationType == stats.LK || AnimationType == stats.clLP || AnimationType == stats.clLK))))
                {
                    PlayAnimation(AnimationType.Attack_Throw);
                    return;
                }
                // Both heavy buttons give the midHit move. The press is used up even when that
                // move cannot start.
                if ((hp && inp.buttons[player.HK]) || (hk && inp.buttons[player.HP]))
                {
                    if (CanAttack)
                        PlayAnimation(stats.midHit);
                    return;
                }
                AnimationType n = Normal(hp, hk, lp, crouchHeld, fwd);
                // A normal starts from neutral, during a jump, or as a cancel of a different
                // normal that has connected.
                if (CanAttack || CanJumpAttack || CanCombo(n))
                    PlayAnimation(n);
                return;
            }
            if (!CanAttack)
                return;
            // Block poses are only taken when a threat is near: an attacking enemy within 450 px,
            // or an enemy fireball within 400 px.
            bool threat = enemy.IsAttacking && Xdist < 450 || (EnemyFireball != null && Math.Abs(EnemyFireball.Position.X - _position.X) < 400);
            // Up must have been held for at least 2 frames before a jump starts.
            if (inp.buttons[Input.UP] && histLen[histCount - 1] >= 2)
                PlayAnimation(fwd ? AnimationType.JumpForward : back ? AnimationType.JumpBackward : AnimationType.JumpUp);
            else if (DoubleTap(Inputs.Forward) || (AnimationType == AnimationType.DashForward && fwd))
                Keep(AnimationType.DashForward);
            else if (DoubleTap(Inputs.Backward))
                PlayAnimation(AnimationType.DashBackward);
            else if (wantBlock && threat)
                Keep(crouchHeld ? AnimationType.Block_Low : AnimationType.Block_High);
            else if (crouchHeld)
                Keep(AnimationType.Crouch);
            else if (fwd)
                Keep(AnimationType.MoveForward);
            else if (back)
                Keep(AnimationType.MoveBackward);
            else
                Keep(stats.idle);
        }

        bool DoubleTap(Inputs d)
        {
            int n = histCount;
            // A double tap is a 1-frame run of d, preceded by under 10 frames of neutral and a
            // first tap of d shorter than 12 frames. It fires on the first frame of the second
            // tap.
            return n >= 3 && histDir[n - 1] == d && histLen[n - 1] == 1 && histDir[n - 2] == Inputs.None && histLen[n - 2] < 10 && histDir[n - 3] == d && histLen[n - 3] < 12;
        }

        AnimationType Normal(bool hp, bool hk, bool lp, bool down, bool fwd)
        {
            if (IsAirbourne)
            {
                // In the air, zero horizontal speed selects the straight-up jump versions.
                bool up = velocity.X == 0;
                return hp ? (up ? stats.jUpHP : stats.jHP) : hk ? (up ? stats.jUpHK : stats.jHK) : lp ? (up ? stats.jUpLP : stats.jLP) : (up ? stats.jUpLK : stats.jLK);
            }
            // Crouching with forward held turns the light kick into dfLK.
            if (down)
                return hp ? stats.crHP : hk ? stats.crHK : lp ? stats.crLP : (fwd ? stats.dfLK : stats.crLK);
            // Within 140 px of the enemy the close versions are used.
            if (Xdist < 140)
                return hp ? stats.clHP : hk ? stats.clHK : lp ? stats.clLP : stats.clLK;
            return hp ? stats.HP : hk ? stats.HK : lp ? stats.LP : stats.LK;
        }

        /// <summary>
        /// Maps an attack to the reaction ReceiveHit gives it; any value not listed is a plain hit.
        /// </summary>
        static HitType HitTypeOf(AnimationType t)
        {
            switch (t)
            {
                case AnimationType.Attack_Sweep: case AnimationType.Attack_SlideSweep: case AnimationType.Attack_ChunSweep:
                case AnimationType.Special_ShadowKick: case AnimationType.Special_ShadowKickHigh:
                    return HitType.Sweep;
                case AnimationType.Attack_Uppercut: case AnimationType.Special_DragonPunch: case AnimationType.Special_DragonPunchHigh:
                case AnimationType.Special_WireKick: case AnimationType.Special_WireKickLight: case AnimationType.Special_HeadbuttHeavy:
                    return HitType.Uppercut;
                case AnimationType.Ultimate_Jeffy: case AnimationType.Special_Freeze: case AnimationType.Special_FreezeSlow:
                    return HitType.Stun;
                case AnimationType.Attack_Roundhouse: case AnimationType.Attack_SoccerKick: case AnimationType.Attack_DropKick:
                case AnimationType.Special_FireballSlow: case AnimationType.Special_Fireball: case AnimationType.Jeffy_ShoulderCharge:
                case AnimationType.Special_PunchComboLong: case AnimationType.Special_Headbutt: case AnimationType.Special_TeleportKick:
                case AnimationType.Special_TornadoKickHeavy: case AnimationType.Special_Meteor: case AnimationType.Special_MeteorSlow:
                case AnimationType.Special_FlyingKick: case AnimationType.Special_DivingKickLong: case AnimationType.Special_Ball:
                case AnimationType.Ultimate_Abe: case AnimationType.Ultimate_Boxer: case AnimationType.Ultimate_SomeGirl:
                case AnimationType.Ultimate_Stomp: case AnimationType.Ultimate_Meteor: case AnimationType.Special_YangKick:
                    return HitType.Knockdown;
            }
            return HitType.Default;
        }

        public void Damage(float dmg)
        {
            // Health stops at 0. Each call counts as one combo hit and adds to the combo's damage.
            Health = Math.Max(0, Health - dmg);
            combo.Count++;
            combo.Damage += dmg;
        }

        public void Knockdown(float vx, float vy)
        {
            SetAnim(AnimationType.Fall);
            velocity = new Vector2(vx, vy);
            // Lifting the fighter to at least y -1 makes it airborne at once, so Update applies
            // gravity and Land ends the fall.
            _position.Y = Math.Min(_position.Y, -1);
            jumping = false;
        }

        // an attack reached this fighter; false when it was blocked
        public bool ReceiveHit(Avatar att, int dmg, AnimationType src, Vector2 point)
        {
            // away is +1 when this fighter is right of the attacker and -1 when left. At equal X
            // it is the reverse of this fighter's own facing.
            int away = _position.X > att._position.X ? 1 : _position.X < att._position.X ? -1 : -direction;
            // A low only counts while the attacker is still in the animation that caused the hit.
            // A low must be blocked crouching and an overhead standing.
            bool low = att.AnimationType == src && att.IsLowAttack, over = IsOverhead(src);
            // Blocking needs a neutral or blocking ground state, block intent, and the right
            // height.
            if (CanBlock && wantBlock && !(low && !crouchHeld) && !(over && crouchHeld))
            {
                SetAnim(crouchHeld ? AnimationType.Block_Low : AnimationType.Block_High);
                // Hits of 8 or more damage count as heavy, giving longer blockstun and a heavier
                // sound.
                stun = dmg >= 8 ? 0.35f : 0.2f;
                velocity.X = away * 250;
                Sound.Play(dmg >= 8 ? Sounds.HeavyBlock : Sounds.LightBlock);
                engine.TriggerParticle(ParticleType.Block, point);
                return false;
            }
            Damage(dmg);
            Sound.Play(dmg >= 8 ? Sounds.HeavyHit : Sounds.LightHit);
            engine.TriggerParticle(dmg >= 8 ? ParticleType.HeavyHit : ParticleType.LightHit, point);
            HitType ht = HitTypeOf(src);
            if (ai != null)
                ai.madeDecision = false;
            // Reactions in priority order: death, stun moves, sweeps, uppercuts, knockdown moves,
            // any hit while airborne or falling, then a standing or crouching flinch.
            if (Dead)
            {
                Knockdown(away * 300, -500);
                Sound.Play(Sounds.Pain);
            }
            else if (ht == HitType.Stun)
            {
                SetAnim(src == AnimationType.Ultimate_Jeffy ? AnimationType.Hit_Stun : AnimationType.Hit_Frozen);
                stun = src == AnimationType.Ultimate_Jeffy ? 1.5f : 1f;
                velocity = Vector2.Zero;
            }
            else if (ht == HitType.Sweep)
                Knockdown(away * 150, -350);
            else if (ht == HitType.Uppercut)
                Knockdown(away * 100, -850);
            else if (ht == HitType.Knockdown)
                Knockdown(away * 350, -500);
            else if (IsAirbourne || IsFalling)
                Knockdown(away * 200, -450);
            else
            {
                bool heavy = dmg >= 8;
                if (crouchHeld)
                    SetAnim(heavy ? AnimationType.Hit_Crouch : AnimationType.Hit_Crouch_Short);
                else if (att.HitArea.Center.Y < _position.Y - 200)
                    SetAnim(heavy ? AnimationType.Hit_High : AnimationType.Hit_High_Short);
                else
                    SetAnim(heavy ? AnimationType.Hit_Mid : AnimationType.Hit_Mid_Short);
                velocity.X = away * (heavy ? 350 : 220);
            }
            return true;
        }

        // spawns the projectiles of a throwing animation (when spawn is true); answers whether the type throws any
        bool Projectile(AnimationType t, bool spawn)
        {
            // Spawns 80 px ahead of and 200 px above the feet. Without an engine nothing spawns
            // and the method only answers whether t throws.
            float d = direction, x = _position.X + d * 80, y = _position.Y - 200;
            FightEngine e = engine;
            if (e == null)
                spawn = false;
            switch (t)
            {
                case AnimationType.Special_FireballSlow: if (spawn) e.AddFireball(idx, x, y, d * 400, 0, 8, 60, 0, t); return true;
                case AnimationType.Special_Fireball: if (spawn) e.AddFireball(idx, x, y, d * 650, 0, 10, 60, 0, t); return true;
                case AnimationType.Ultimate_Abe: if (spawn) e.AddFireball(idx, x, y, d * 700, 0, 28, 120, 0, t); return true;
                case AnimationType.Special_FreezeSlow: if (spawn) e.AddFireball(idx, x, y, d * 350, 0, 6, 60, 1, t); return true;
                case AnimationType.Special_Freeze: if (spawn) e.AddFireball(idx, x, y, d * 550, 0, 8, 60, 1, t); return true;
                case AnimationType.Special_NinjaStar: if (spawn) e.AddFireball(idx, x, y, d * 800, 0, 6, 40, 2, t); return true;
                case AnimationType.Special_NinjaStarHard: if (spawn) e.AddFireball(idx, x, y, d * 1000, 0, 8, 40, 2, t); return true;
                // A kunai thrown while airborne also moves downward.
                case AnimationType.Special_Kunai: if (spawn) e.AddFireball(idx, x, y, d * 900, IsAirbourne ? 400 : 0, 5, 40, 2, t); return true;
                case AnimationType.Special_KunaiHeavy: if (spawn) e.AddFireball(idx, x, y, d * 1100, IsAirbourne ? 500 : 0, 7, 40, 2, t); return true;
                case AnimationType.Special_AirFireballSlow: if (spawn) e.AddFireball(idx, x, y, d * 400, 400, 8, 60, 0, t); return true;
                case AnimationType.Special_AirFireballFast: if (spawn) e.AddFireball(idx, x, y, d * 600, 600, 10, 60, 0, t); return true;
                // Meteors start high above the stage, ahead of the fighter, and fall diagonally.
                case AnimationType.Special_MeteorSlow: if (spawn) e.AddFireball(idx, _position.X + d * 200, -700, d * 250, 600, 10, 80, 4, t); return true;
                case AnimationType.Special_Meteor: if (spawn) e.AddFireball(idx, _position.X + d * 350, -800, d * 350, 800, 12, 80, 4, t); return true;
                case AnimationType.Alien_TwinBall:
                case AnimationType.Alien_TwinBallUp:
                    bool up = t == AnimationType.Alien_TwinBallUp;
                    if (spawn)
                    {
                        e.AddFireball(idx, x, y, d * (up ? 350 : 500), up ? -350 : 0, 6, 50, 3, t);
                        e.AddFireball(idx, x, y + 80, d * (up ? 450 : 500), up ? -250 : 0, 6, 50, 3, t);
                    }
                    return true;
                case AnimationType.Ultimate_Meteor:
                    if (spawn)
                        for (int i = 0; i < 3; i++)
                            e.AddFireball(idx, enemy._position.X + (i - 1) * 120, -800 - i * 250, 0, 900, 10, 80, 4, t);
                    return true;
                case AnimationType.Ultimate_Stomp:
                    // The stomp hits directly instead of spawning a projectile, and only against a
                    // grounded, living, non-invincible enemy. It returns spawn, so FireballAnim
                    // reports false for it.
                    if (spawn && !enemy.IsAirbourne && !enemy.Dead && enemy.invincible <= 0)
                    {
                        e.TriggerParticle(ParticleType.StompDust, enemy._position);
                        enemy.ReceiveHit(this, 25, t, enemy._position);
                    }
                    return spawn;
            }
            return false;
        }
    }
}
