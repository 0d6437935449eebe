using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;
using MyFightEngine;
using MyInput;
namespace AvatarFighter
{
    /// <summary>
    /// Used to create CPU logic based on the Avatar class.
    /// </summary>
    public class AIBrain
    {
        /// <summary>
        /// Allows the user to change the difficulty of all AIs in the game.
        /// </summary>
        public static AI_Difficulty DIFFICULTYSETTING = AI_Difficulty.Normal;
        public enum AI_Difficulty { Easy, Normal, Hard }
        /// <summary>
        /// The highest difficulty an AI can reach.
        /// </summary>
        public const int MAX_DIFFICULTY = 5;

        // Cooldowns on charging moves.
        protected float backChargeCool = 0, downChargeCool = 0;
        /// <summary>
        /// The Avatar that this brain is controlling.
        /// </summary>
        protected Avatar a;                             // The avatar this brain is controlling
        /// <summary>
        /// Set this to true to temporarily disable this Brain.
        /// </summary>
        public bool disabled = false;
        /// <summary>
        /// The Avatar's current state (ie. using fireballs, dashing, etc)
        /// </summary>
        public AIState aiState = AIState.None;
        /// <summary>
        /// The Avatar's state timer.
        /// </summary>
        protected TimeSpan aiTimer;
        /// <summary>
        /// Used to make decisions about the current state, tied directly to the currect aiState.
        /// </summary>
        protected float aiTag = -1;
        /// <summary>
        /// Set the difficulty of this CPU.
        /// </summary>
        protected int difficulty;

        /// <summary>
        /// Chance that the avatar will cancel a thrown attack
        /// </summary>
        private float throwCancelPercent;
        /// <summary>
        /// The chance that the CPU will react to an offensive AI state with a defensive one.
        /// </summary>
        private float blockPercent;
        /// <summary>
        /// Current random number between 0 and 100, used to determine if the AI should react to something or not.
        /// </summary>
        private int randomNum;
        /// <summary>
        /// After "RandomNum" is set, this determines whether or not the AI will react to an offensive aiState.
        /// </summary>
        public bool gonnaReact = false;   // After RandomNum is set, this determines whether or not the AI will react to an offensive aiState 
        /// <summary>
        /// Whether or not we've already rolled the dice to see if the AI will react to an offensive aiState
        /// </summary>
        public bool madeDecision = false; // Have we already rolled the dice to see if we'll react to an offensive aiState
        /// <summary>
        /// The AIbrain's chance to combo into more attacks if they have the chance (don't forget to multiply this by Difficulty!)
        /// </summary>
        private float comboCommitPercent { get { return blockPercent; } }      // The chance of committing to a combo if he has a chance to combo.

        /// <summary>
        /// The maximum amount of time the AI can wait before committing oan attack after doing its blocking reaction.
        /// </summary>
        private float attackMaxDelay;
        /// <summary>
        /// If attackDelayTimer is greater than 0 then don't do our action - give the player a chance to react.
        /// </summary>
        protected float attackDelayTimer = 0f;
        /// <summary>
        /// Some flags to determine what the AI can and can't do, depending on difficulty! (ie. sweep cancels, flash kicks, etc.)
        /// </summary>
        protected int flags;

        // Is the enemy knocked down?
        protected bool EnemyKnockedDown { get { return a.Enemy.AnimationType == AnimationType.Fall && !(a.Enemy.animation.CurrFrame < 18); } }
        // Is the enemy within reach of us?
        protected bool EnemyCanBeHit { get { return a.Enemy.Collision != Rectangle.Empty || a.Enemy.Collision2 != Rectangle.Empty; } }
        /// <summary>
        /// The special move we will use in a sweepCombo.
        /// </summary>
        protected AnimationType sweepComboMove = AnimationType.Guard;
        /// <summary>
        /// Easy access to the Avatar's input class.
        /// </summary>
        private Input Input { get { return a.Input; } }
        /// <summary>
        /// Easy access to the enemy Avatar
        /// </summary>
        private Avatar Enemy { get { return a.Enemy; } }
        /// <summary>
        /// Returns the distance between two avatars.
        /// </summary>
        protected float Xdist { get { return a.Xdist; } }
        /// <summary>
        /// Returns the vertical distance between two Avatars.
        /// </summary>
        protected float Ydist { get { return a.Ydist; } }

        /// <summary>
        /// A list of fireballs we have already processed this roundxs
        /// </summary>
        public List<int> processedFireballs = new List<int>();

        /// <summary>
        /// AI Events?
        /// </summary>
        public int events;
        /// <summary>
        /// Used as a cooldown to prevent rapid-pokes from an Avatar.
        /// </summary>
        private int pokes;
        private float blockTimer = 0;
        /// <summary>
        /// Creates an AI brain for the given avatar.
        /// </summary>
        /// <param name="av"></param>
        public AIBrain(Avatar av)
        {
            // Handle difficulty. Multiply the base difficulty by the difficulty setting.
            float diff = MovieClips.SingleGame.difficulty;

            // DIFFICULTYSETTING is read only here, so changing it affects brains built afterwards.
            // With a base difficulty of 4, Easy gives 2, Normal 3.2 and Hard 6, which is capped to
            // 5.
            switch (DIFFICULTYSETTING)
            {
                case AI_Difficulty.Easy:
                    diff /= 2;
                    break;
                case AI_Difficulty.Normal:
                    diff /= 1.25f;
                    break;
                case AI_Difficulty.Hard:
                    diff += 2;
                    if (diff >= MAX_DIFFICULTY)     // Hard mode != Max Difficulty
                        diff = MAX_DIFFICULTY;
                    break;
            }
            // The cast truncates, so 3.2 becomes 3. The percentages below still use the
            // untruncated diff.
            difficulty = (int)diff;
            // Chance that the AI will react to an attack with a defense move, linear value curve.
            blockPercent = MathHelper.Clamp((diff / MAX_DIFFICULTY) * 75f, 10, 100);
            // blockPercent is diff / 5 * 75, clamped to 10..100. A diff of 3.2 gives 48 and a diff
            // of 5 gives 75. Throw cancels get half that chance, 24 at a diff of 3.2.
            throwCancelPercent = blockPercent / 2;
            // A higher block chance allows a shorter wait before attacking. A blockPercent of 48
            // gives 104, which Think turns into a delay of 0 to 1.03 seconds.
            attackMaxDelay = (100f - blockPercent) * 2f;
            a = av;
        }
        /// <summary>
        /// Private playAnimation method that allows for AI to play sound effects when they call a semi-complete move.
        /// </summary>
        /// <param name="type">AnimationType to play</param>
        protected void PlayAnimation(AnimationType type)
        {
            // We need to play special move SFX when the AI calls their flashkick or DPs.
            SpecialMove s1 = a.GetSpecials[0];
            // Index 1 is read unconditionally, so GetSpecials must hold at least two moves.
            // Specials past the second never get a sound here.
            SpecialMove s2 = a.GetSpecials[1];
            if (s1.sfx != SFX.NULL)
            {
                if (type == s1.animHeavy || type == s1.animLight)
                    Sound.Play(s1.sfx);
            }
            if (s2.sfx != SFX.NULL)
            {
                if (type == s2.animHeavy || type == s2.animLight)
                    Sound.Play(s2.sfx);
            }
            // The sound starts before the animation, in the same call.
            a.PlayAnimation(type);
        }
        /// <summary>
        /// This checks the states of the avatar and the enemey and determines if we should react to something
        /// </summary>
        /// <returns>Returns true if treating with something AI related (like reacting to a fireball or a strong attack).</returns>
        public virtual bool DoReact()
        {
            // We already generate a random number each inputupdate, so try to recycle that number to save time, but only if we haven't already rolled the dice.
            Vector2 pos = a.Position - FightEngine.Instance.camPos + new Vector2(640, 590);

            // There is one roll per decision. While madeDecision stays true, no new number is
            // drawn and gonnaReact keeps its last value.
            if (!madeDecision)
            {
                randomNum = MyRandom.Next(100);
                madeDecision = true;
                // Next(100) gives 0 to 99, so a blockPercent of 48 reacts on 49 of the 100 values.
                if (randomNum > blockPercent)
                    gonnaReact = false;
                else
                    gonnaReact = true;
            }

            if (!gonnaReact)
                return false;

            if (Enemy.IsAttacking && !Enemy.FireballAnim && a.Xdist < 300)
            {
                // Only attacks that haven't landed yet, or multi-hit ones, get blocked. A single
                // hit that already connected falls through to the uppercut punish.
                if (!Enemy.animation.Connected || Enemy.IsMultiHit)
                {
                    // Handle reacting to enemies close to us that are attacking.
                    if (MyRandom.Next(2) == 0 && Xdist > 350 && a.CanJump && pos.X > 300 && pos.X < 980)
                    {
                        ChangeAIState(AIState.Dodge);
                        return false;
                    }
                    else
                    {
                        // Update keeps holding block for a third of a second and skips all other
                        // logic until this runs out.
                        blockTimer = .33f;
                        a.BUTTON_BLOCK = true;
                        if (Enemy.IsLowAttack)
                            Input.buttons[Input.DOWN] = true;
                        // Returning true makes Update skip Think and ProcessAI this tick.
                        return true;
                    }
                }
                // Punish an uppercut with an uppercut of our own.
                if (difficulty >= 2 && a.CanAttack && Xdist < 200 && Enemy.AnimationType == AnimationType.Attack_Uppercut)
                    PlayAnimation(AnimationType.Attack_Uppercut);
            }
            // Fireballs are checked even when no melee reaction happened.
            return DealWithFireballs();
        }
        protected virtual bool DealWithFireballs()
        {
            // Handle reacting to fireballs!
            foreach (Fireball f in FightEngine.Instance.fireballs)
            {
                // Each fireball id is handled once, so an overlapping fireball doesn't restart
                // BlockFireball every tick. f.id must have a value here.
                if (Rectangle.Intersect(a.DefaultCollision, f.HitArea) != Rectangle.Empty && !processedFireballs.Contains(f.id.Value))   // Alright, coming toward us.
                {
                    // This is set directly rather than through ChangeAIState, so aiTag keeps
                    // whatever the previous state left.
                    aiState = AIState.BlockFireball;
                    processedFireballs.Add(f.id.Value);
                    // Stops at the first new fireball; the others are picked up on later calls.
                    return true;
                }

            }
            return false;
        }
        /// <summary>
        /// Changes the AI state and sets up its tag.
        /// </summary>
        public virtual void ChangeAIState(AIState nextState)
        {
            switch (nextState)
            {
                case AIState.Defend:
                    // Defend lasts 0.35 to 0.69 seconds of aiTimer.
                    aiTag = (MyRandom.Next(35) / 100.0f) + 0.35f;
                    break;
                case AIState.Juggle:
                case AIState.LaunchCombo:
                case AIState.RegularCombo:
                case AIState.SweepCombo:
                    // In ProcessAI a tag of -1 marks the opener step, and it is the only value
                    // that allows the dash-in.
                    aiTag = -1; // Tell the Ai it doesn't have to walk towards them, simulate a small animation cancel with this hack.
                    break;
                case AIState.Poke:
                    // pokes is reset only here, so each Poke state allows at most three jabs
                    // within a 0 to 0.39 second window.
                    pokes = 0;
                    aiTag = MyRandom.Next(40) / 100.0f;
                    break;
                case AIState.Counter:
                    // The counter window is 0 to 1.99 seconds.
                    aiTag = MyRandom.Next(200) / 100.0f;
                    break;
                case AIState.Dodge:
                    // ProcessAI turns 0 into a back dash and 1 into a back jump.
                    aiTag = MyRandom.Next(2);
                    break;
                case AIState.Move:
                    // The range is -1.00 to 0.99. The sign gives the walking direction and the
                    // size is roughly the seconds to walk.
                    aiTag = ((MyRandom.Next(200) - 100) / 100.0f);
                    break;
                case AIState.KeepAtDistance:
                case AIState.FireballTrap:
                    // 1 to 5.99 seconds; Abe's override replaces these ranges.
                    aiTag = MyRandom.Next(500) / 100.0f + 1;
                    break;
                // This is here to make sure concrete brains have the required implementations for these cases.
                case AIState.Special_3:
                // States listed here keep the previous aiTag.
                case AIState.Special_4:
                case AIState.MAX:
                case AIState.MidHit:
                case AIState.CloseDistance:
                    break;
            }
            aiState = nextState;
        }
        /// <summary>
        /// Gets called by Update() three times a second to automatically update the AI.
        /// </summary>
        public virtual void Think(GameTime gameTime)
        {
            // Set up some temporary variables
            Avatar Enemy = a.Enemy;
            float xDist = a.Xdist;
            float yDist = a.Ydist;

            // aiTimer restarts for the state picked here, and Update adds this tick's time right
            // after Think returns.
            aiTimer = TimeSpan.Zero;

            // Higher difficulty widens the random pick over the enum. Difficulty 0 picks among the
            // first 7 values, 3 among the first 11 (7 + 4.5 truncated), and 5 among the first 14.
            AIState max = (AIState)7 + (int)(difficulty * 1.5f);
            ChangeAIState((AIState)MyRandom.Next((int)max));

            // Handle juggles!
            if (xDist < 500 && yDist > 200 && Enemy.IsFalling && difficulty >= 3 && Enemy.HasCollision)
                ChangeAIState(AIState.Juggle);

            switch (aiState)
            {
                case AIState.RegularCombo:
                case AIState.SweepCombo:
                case AIState.LaunchCombo:
                case AIState.Counter:
                case AIState.Juggle:
                    break;
                default:
                    // Up close, a difficulty-based choice replaces the random pick, unless a
                    // combo, counter or juggle was already chosen.
                    if (xDist < 200 && yDist < 200)
                    {
                        // Attack when the enemy is idle, or when its single-hit attack has already
                        // connected. Only this path sets attackDelayTimer; an attackMaxDelay of
                        // 104 gives 0 to 1.03 seconds.
                        if (!Enemy.IsAttacking || (Enemy.IsAttacking && Enemy.animation.Connected && !Enemy.IsMultiHit))
                        {
                            // Difficulties of 5 and above take the default branch.
                            switch (difficulty)
                            {
                                case 0:
                                    if (MyRandom.Next(2) == 0)
                                        ChangeAIState(AIState.LightAttack);
                                    else
                                        ChangeAIState(AIState.HeavyAttack);
                                    break;
                                case 1:
                                    if (Enemy.CanBlock || Enemy.IsBlocking)
                                        ChangeAIState(AIState.LightAttack);
                                    else
                                        ChangeAIState(AIState.HeavyAttack);
                                    break;
                                case 2:
                                    if (MyRandom.Next(2) == 0)
                                        ChangeAIState(AIState.RegularCombo);
                                    else if (Enemy.CanBlock || Enemy.IsBlocking)
                                        ChangeAIState(AIState.LightAttack);
                                    else
                                        ChangeAIState(AIState.HeavyAttack);
                                    break;
                                case 3:

                                    switch (MyRandom.Next(3))
                                    {
                                        case 0:
                                            ChangeAIState(AIState.RegularCombo);
                                            break;
                                        case 1:
                                            ChangeAIState(AIState.LaunchCombo);
                                            break;
                                        case 2:
                                            ChangeAIState(AIState.Counter);
                                            break;
                                    }
                                    break;
                                case 4:

                                    switch (MyRandom.Next(4))
                                    {
                                        case 0:
                                            ChangeAIState(AIState.RegularCombo);
                                            break;
                                        case 1:
                                            ChangeAIState(AIState.LaunchCombo);
                                            break;
                                        case 2:
                                            ChangeAIState(AIState.SweepCombo);
                                            break;
                                        case 3:
                                            ChangeAIState(AIState.Throw);
                                            break;
                                    }
                                    break;
                                default:
                                    switch (MyRandom.Next(3))
                                    {
                                        case 0:
                                            ChangeAIState(AIState.LaunchCombo);
                                            break;
                                        case 1:
                                            ChangeAIState(AIState.SweepCombo);
                                            break;
                                        case 2:
                                            if (Enemy.IsCrouching)
                                                ChangeAIState(AIState.MidHit);
                                            else
                                                ChangeAIState(AIState.Throw);
                                            break;
                                    }
                                    break;
                            }
                            // Consider an attack delay to make CPU more reactionable.
                            // Bigger delay = more chance to react, smaller delay = more aggressive behavior.
                            attackDelayTimer = MyRandom.Next((int)attackMaxDelay) / 100f;
                        }
                    }
                    break;
            }
        }
        /// <summary>
        /// For a lot of people this is the only method they would need to override, this calls the methods;
        /// Think (when aiState is None)
        /// DoReact (Fireballs, Blockings, etc), returns True when it reacts, so
        /// ProcessAI (Do whatever the AI wants to do, ie. fight)
        /// </summary>
        public void Update(GameTime gameTime)
        {
            if (disabled)   // For debugging
                return;

            // Update Ai cooldowns.
            backChargeCool -= (float)gameTime.ElapsedGameTime.TotalSeconds;
            // The cooldowns keep falling below zero; nothing here clamps them.
            downChargeCool -= (float)gameTime.ElapsedGameTime.TotalSeconds;

            // Processing for AttackThrows.
            if (!madeDecision)
            {
                // This runs only while thrown and before a decision was made. Because the roll
                // sets madeDecision without setting gonnaReact, a later DoReact keeps its previous
                // gonnaReact.
                switch (a.AnimationType)
                {
                    case AnimationType.Hit_SuperThrown:
                    case AnimationType.Hit_Thrown:
                        randomNum = MyRandom.Next(100);
                        if (randomNum <= throwCancelPercent)
                        {
                            // A cancel happens only within the first 0.0675 of the avatar's timer;
                            // a successful roll after that does nothing.
                            if (a.timer < 0.0675f)
                                FightEngine.Instance.CancelThrow();
                        }
                        madeDecision = true;
                        // While thrown, nothing else runs this tick.
                        return;
                }
            }

            // This is the hold started by DoReact. It keeps blocking, crouches against low
            // attacks, and skips every later step until the time runs out.
            if (blockTimer > 0)
            {
                a.BUTTON_BLOCK = true;
                if (Enemy.IsLowAttack)
                    Input.buttons[Input.DOWN] = true;
                blockTimer -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                return;
            }

            // Arrow keying on wakeup adds a little more AI respect.
            if (a.AnimationType == AnimationType.GetUp)
            {
                // This roll also sets madeDecision without touching gonnaReact, so DoReact reuses
                // its previous gonnaReact afterwards.
                if (!madeDecision)
                {
                    randomNum = MyRandom.Next(100);
                    madeDecision = true;
                }
                // If this CPU has defense this time, then tap back so that 
                // blocking will activate right when they get up, to help defend against stand grabs/GetUpMixups.
                if (randomNum <= blockPercent)
                    Input.buttons[a.BACKWARD] = true;
            }
            // Early out if we're doing a certain action, or if the round is over.
            if (FightEngine.Instance.RoundOver || a.IsHurt || a.IsFalling || a.IsAttacking || (!a.CanAttack && !a.IsJumping))
            {
                // AI can still do certain actions while it is attacking, and while it is hurt.
                bool canSpecial = false;    // See if we can do any specials to allow for special cancels.
                // Once one special is usable, the rest are no longer queried; any usable special
                // allows a cancel.
                foreach (SpecialMoves m in a.specials)
                {
                    SpecialMove move = SpecialMove.moves[(int)m];
                    if (!canSpecial)
                        canSpecial = a.CanSpecial(move);
                }

                // With a combo or special cancel available, only a combo or juggle state may go
                // on; any other state waits.
                if (a.CanCombo(a.stats.HP) || canSpecial)   // Check for combos.
                {
                    if (aiState != AIState.RegularCombo && aiState != AIState.LaunchCombo && aiState != AIState.Juggle && aiState != AIState.SweepCombo)
                        return;
                }
                else if (a.landed)  // Examine recovery opportunities.
                {
                    // A landed avatar that is flipping, hurt or falling waits. A landed avatar in
                    // any other busy state goes on to DoReact.
                    if (a.AnimationType == AnimationType.Flip)
                        return;
                    else if (a.IsHurt || a.IsFalling)
                        return;
                }
                else
                {
                    // The only other cases we react to
                    if (aiState != AIState.Defend)
                        return;
                }
            }
            // They may have the opportunity to react to something.
            if (DoReact())
                return;
            // If we got here then we're not reacting...
            if (aiState == AIState.None)
            {
                // Here's the switcheroo for the AI To make a decision.
                Think(gameTime);
            }

            // events is cleared on every tick that gets this far.
            events = 0;
            // Time is added after Think, so a new state's timer includes this tick.
            aiTimer += gameTime.ElapsedGameTime;
            // Wait until we don't have an attack delay to perform our action.
            if (attackDelayTimer > 0)
            {
                // ProcessAI is held back until Think's delay runs out, giving the opponent time to
                // react.
                attackDelayTimer -= (float)gameTime.ElapsedGameTime.TotalSeconds;
            }
            else
                ProcessAI(gameTime);
        }
        /// <summary>
        /// Process logic. This is supposed to be an overridden method.
        /// </summary>
        public virtual void ProcessAI(GameTime gameTime)
        {
            // Handle AI state here!
            Fireball enemyFireball = a.EnemyFireball;
            CharacterStats CPUstats = a.stats;
            switch (aiState)
            {
                case AIState.Move:
                    // dir is 0 only when aiTag is exactly 0. In that case RIGHT is pressed once
                    // and the state ends.
                    int dir = Math.Sign(aiTag);
                    if (aiTag < 0)
                        Input.buttons[Input.LEFT] = true;
                    else
                        Input.buttons[Input.RIGHT] = true;

                    // This walks the tag toward zero. A tag of 0.5 holds right for about half a
                    // second, and -0.8 holds left for about 0.8 seconds.
                    aiTag -= (float)gameTime.ElapsedGameTime.TotalSeconds * dir;

                    if (Math.Sign(aiTag) != dir || dir == 0)
                        ChangeAIState(AIState.None);
                    break;
                case AIState.Ultimate:
                    a.ActivateUlt();
                    ChangeAIState(AIState.None);
                    break;
                case AIState.Counter:
                    if (Enemy.IsAttacking)
                    {
                        // Block until the enemy's attack connects, then punish: an uppercut within
                        // 170, a crouching heavy kick beyond that.
                        if (!Enemy.animation.Connected)
                        {
                            a.BUTTON_BLOCK = true;
                            if (Enemy.IsLowAttack)
                                Input.buttons[Input.DOWN] = true;
                        }
                        else
                        {
                            if (Xdist < 170)
                                PlayAnimation(AnimationType.Attack_Uppercut);
                            else
                                PlayAnimation(CPUstats.crHK);
                            ChangeAIState(AIState.None);
                        }
                    }
                    else if (Xdist > 200 && !a.IsCrouching)
                        Input.buttons[a.FORWARD] = true;
                    else
                        Input.buttons[Input.DOWN] = true;

                    // The state ends after aiTag seconds even if no punish happened.
                    if (aiTimer.TotalSeconds > aiTag)
                        ChangeAIState(AIState.None);

                    break;
                case AIState.JumpIn:
                    if (a.landed)
                    {
                        aiState = AIState.None;
                        return;
                    }
                    if (a.CanJumpAttack)
                    {
                        // Kicks only while close and above a height of -100; otherwise it just
                        // keeps falling.
                        if (!a.IsAttacking && Xdist < 200 && Ydist < 250 && a.Position.Y < -100)
                            PlayAnimation(CPUstats.jHK);
                    }
                    else if (a.CanJump)
                        PlayAnimation(AnimationType.JumpForward);


                    break;
                case AIState.RunIn:
                    if (a.AnimationType != AnimationType.DashForward)
                        PlayAnimation(AnimationType.DashForward);
                    Input.buttons[a.FORWARD] = true;
                    if (Xdist < 200)
                        aiState = AIState.None;
                    break;
                case AIState.Defend:
                    if (Enemy.IsAttacking)
                    {
                        Input.buttons[a.BACKWARD] = true;
                        if (Enemy.IsLowAttack)
                            Input.buttons[Input.DOWN] = true;
                    }
                    if (aiTimer.TotalSeconds > aiTag)
                        aiState = AIState.None;
                    break;
                case AIState.Poke:
                    // Returns without changing state, so the poke resumes once the enemy is no
                    // longer down.
                    if (EnemyKnockedDown) // BugFix for Alien using light jab roll into poke.
                        return;

                    if (Xdist > 150)
                    {
                        if (a.AnimationType != AnimationType.DashForward)
                            PlayAnimation(AnimationType.DashForward);
                        Input.buttons[a.FORWARD] = true;
                    }
                    else
                    {
                        ++pokes;
                        // pokes counts ticks spent in range, so at most three jabs are played per
                        // Poke state.
                        if (pokes <= 3)
                            PlayAnimation(CPUstats.LP);
                        else
                            aiState = AIState.None;
                    }
                    // The state ends after aiTag seconds even if it is still closing in.
                    if (aiTimer.TotalSeconds > aiTag)
                        aiState = AIState.None;
                    break;
                case AIState.Throw:
                    // Stays in this state while the enemy is down or out of reach; only a throw
                    // attempt ends it.
                    if (EnemyKnockedDown)
                        return;

                    if (!EnemyCanBeHit)
                        return;

                    if (Xdist > 150)
                        Input.buttons[a.FORWARD] = true;
                    else
                    {
                        PlayAnimation(AnimationType.Attack_Throw);
                        aiState = AIState.None;
                    }
                    break;
                case AIState.RegularCombo:
                case AIState.SweepCombo:
                case AIState.LaunchCombo:
                    // The dash-in happens only before the opener (tag -1); later steps never
                    // chase.
                    if (Xdist > 150 && aiTag == -1)
                    {
                        if (a.AnimationType != AnimationType.DashForward)
                            PlayAnimation(AnimationType.DashForward);
                        Input.buttons[a.FORWARD] = true;
                        return;
                    }

                    if (!EnemyCanBeHit)
                        return;
                    // Combo first hit
                    if (aiTag == 0)
                    {
                            // Step 0: by the next processed tick the opener must have connected
                            // and just hit, otherwise the combo is dropped.
                            if (a.animation.Connected)
                            {
                                aiTag = 1;
                                if (!a.animation.justHit)
                                {
                                    aiState = AIState.None;
                                    return;
                                }
                            }
                            else
                            {
                                aiState = AIState.None;
                                return;
                            }
                    }
                    else if (aiTag == -1)
                    {
                        // Step -1 plays a random light opener and moves on to step 0.
                        switch (MyRandom.Next(4))
                        {
                            case 0:
                                PlayAnimation(CPUstats.LP);
                                break;
                            case 1:
                                PlayAnimation(CPUstats.LK);
                                break;
                            case 2:
                                PlayAnimation(CPUstats.crLP);
                                break;
                            case 3:
                                PlayAnimation(CPUstats.crLK);
                                break;
                        }
                        aiTag = 0;
                    }
                    else if (aiTag == 1)
                    {
                        if (aiState == AIState.LaunchCombo)
                        {
                            // A launch continues as a Juggle at step 0, which skips the juggle's
                            // dash and light hit.
                            aiTag = 0;
                            aiState = AIState.Juggle;
                            PlayAnimation(CPUstats.crHP);
                        }
                        else if (aiState == AIState.SweepCombo)
                        {
                            // A sweep combo moves on to step 2, which plays sweepComboMove.
                            aiTag = 2;
                            PlayAnimation(CPUstats.crHK);
                        }
                        else
                        {
                            // Randomize "HeavyAttack" combos.
                            switch (MyRandom.Next(4))
                            {
                                case 0:
                                    PlayAnimation(CPUstats.HP);
                                    break;
                                case 1:
                                    PlayAnimation(CPUstats.HK);
                                    break;
                                case 2:
                                    PlayAnimation(CPUstats.crHP);
                                    break;
                                case 3:
                                    PlayAnimation(CPUstats.crHK);
                                    break;
                            }
                            aiState = AIState.None;
                        }
                    }
                    else if (aiTag == 2)
                    {
                        // NULL means this brain has no special follow-up for sweeps.
                        if (sweepComboMove != AnimationType.NULL)
                            PlayAnimation(sweepComboMove);
                        aiState = AIState.None;
                    }
                    break;
                case AIState.Juggle:
                    if (Xdist > 150 && aiTag == -1)
                    {
                        if (a.AnimationType != AnimationType.DashForward)
                            PlayAnimation(AnimationType.DashForward);
                        Input.buttons[a.FORWARD] = true;
                        return;
                    }
                    // Special case for juggles, since you'll start floating away from your opponnent.
                    if (Ydist < 250)
                    {
                        // Waits while the vertical gap is too large. Steps -1 (light), 0 and 1
                        // (heavy) give up to three hits from -1, or two after a launch.
                        if (aiTag == -1)
                        {
                            switch (MyRandom.Next(4))
                            {
                                case 0:
                                    PlayAnimation(CPUstats.LP);
                                    break;
                                case 1:
                                    PlayAnimation(CPUstats.LK);
                                    break;
                                case 2:
                                    PlayAnimation(CPUstats.crLP);
                                    break;
                                case 3:
                                    PlayAnimation(CPUstats.crLK);
                                    break;
                            }
                        }
                        else
                        {
                            switch (MyRandom.Next(4))
                            {
                                case 0:
                                    PlayAnimation(CPUstats.HP);
                                    break;
                                case 1:
                                    PlayAnimation(CPUstats.HK);
                                    break;
                                case 2:
                                    PlayAnimation(CPUstats.crHP);
                                    break;
                                case 3:
                                    PlayAnimation(CPUstats.crHK);
                                    break;
                            }
                        }
                        aiTag++;
                        if (aiTag > 1)
                            aiState = AIState.None;
                    }
                    break;
                case AIState.Sweep:
                    if (EnemyKnockedDown)   // BugFix for Alien using light jab roll into poke.
                        return;

                    if (Xdist > 200)
                    {
                        Input.buttons[a.FORWARD] = true;
                    }
                    else
                    {
                        PlayAnimation(CPUstats.crHK);
                        aiState = AIState.None;
                    }
                    break;
                case AIState.Dodge:     // Do the dash jump in!
                    if (a.landed)       // Early out
                    {
                        ChangeAIState(AIState.None);
                        return;
                    }
                    // Tag 0 dashes back and 1 jumps back. Setting -1 afterwards stops the move
                    // from being replayed until the state ends on landing.
                    switch ((int)aiTag)
                    {
                        case 0:
                            PlayAnimation(AnimationType.DashBackward);
                            break;
                        case 1:
                            PlayAnimation(AnimationType.JumpBackward);
                            break;
                    }
                    aiTag = -1;
                    break;
                case AIState.JumpFireball:
                    if (enemyFireball != null)
                    {
                        float fireballDist = enemyFireball.Position.X - a.Position.X;
                        // Seconds until the fireball arrives: 325 apart at 500 per second gives
                        // 0.65, which is not yet below the limit. A zero horizontal velocity gives
                        // infinity or NaN, which never passes the check.
                        float time = Math.Abs(fireballDist / enemyFireball.Velocity.X);
                        if (time < 0.65f && a.CanJump)
                        {
                            aiState = AIState.JumpIn;
                            // JumpIn runs in this same tick.
                            goto case AIState.JumpIn;
                        }
                    }
                    else
                    {
                        // With no fireball, the state waits until any jump in progress is over.
                        if (!a.IsJumping)
                            aiState = AIState.None;
                    }
                    break;
                case AIState.BlockFireball:
                    if (enemyFireball != null)
                        a.BUTTON_BLOCK = true;
                    else
                        aiState = AIState.None;
                    break;
                case AIState.Block:
                    // Still blocks on this tick even when the state ends.
                    if (aiTimer.TotalSeconds > .15f && !Enemy.IsAttacking)
                        aiState = AIState.None;
                    if (Enemy.IsLowAttack)
                        Input.buttons[Input.DOWN] = true;
                    a.BUTTON_BLOCK = true;
                    break;
                case AIState.LightAttack:
                    switch (MyRandom.Next(4))
                    {
                        case 0:
                            PlayAnimation(CPUstats.LP);
                            break;
                        case 1:
                            PlayAnimation(CPUstats.crLP);
                            break;
                        case 2:
                            PlayAnimation(CPUstats.LK);
                            break;
                        case 3:
                            PlayAnimation(CPUstats.crLK);
                            break;
                    }
                    aiState = AIState.None;
                    break;
                case AIState.HeavyAttack:
                    switch (MyRandom.Next(4))
                    {
                        case 0:
                            Input.buttons[a.BUTTON_HEAVY_KICK] = true;
                            break;
                        case 1:
                            Input.buttons[a.BUTTON_HEAVY_PUNCH] = true;
                            break;
                        case 2:
                            PlayAnimation(CPUstats.crHP);
                            break;
                        case 3:
                            PlayAnimation(CPUstats.crHK);
                            break;
                    }
                    aiState = AIState.None;
                    break;
                case AIState.MidHit:
                    PlayAnimation(CPUstats.midHit);
                    aiState = AIState.None;
                    break;
                // Any state without handling here falls back to None.
                default:
                    ChangeAIState(AIState.None);
                    return;
            }
        }
    }
}
