/*
 * Specializes the base AI brain for one character whose kit includes fireball and rising special
 * moves. The constructor sets the character's flag bits and its sweep-combo finisher. Think lets
 * the base brain roll a random state and then overwrites it: against an Alien enemy, when an enemy
 * fireball is out and ours is ready, and, at maximum difficulty, near the wall or at long range.
 * ChangeAIState supplies shorter, character-specific timers for the two zoning states and defers
 * every other state to the base. ProcessAI runs the character's own states and hands everything
 * else to the base brain.
 */
using MyFightEngine;
using Microsoft.Xna.Framework;
using MyInput;

namespace AvatarFighter
{
    /// <summary>
    /// Implementation of the AIBrain's ProcessAI and Think methods to handle Abe's special moves.
    /// </summary>
    public class AIBrain_Abe : AIBrain
    {
        public AIBrain_Abe(Avatar av)
            : base(av)
        {
            // Flags start at 0 in the base class, so these two lines leave flags equal to 6.
            flags += (1 << 1);      // Fireball KD
            flags += (1 << 2);      // Punish Flashkick

            // The base ProcessAI plays this move as the third SweepCombo step, after the crouching
            // heavy kick.
            sweepComboMove = AnimationType.Special_Fireball;
        }

        public override void Think(GameTime gameTime)
        {
            // Do basic Think first, if they react, they'll react...
            base.Think(gameTime);

            // These checks run in order after the base roll, so the last one that matches decides
            // the state.
            switch (a.Enemy.stats.character)
            {
                case CharacterType.Alien:
                    ChangeAIState(AIState.CloseDistance);
                    break;
            
                case CharacterType.Boxer:
                    break;
            }
            // True when the avatars are more than 300 apart and the enemy is within 200 of the
            // arena edge it is facing. For example, Xdist 400, direction -1 and enemy X =
            // AVA_MIN_X + 150 gives true.
            bool atTheWall = ((a.Xdist > 300) && ((a.Enemy.Position.X < FightEngine.AVA_MIN_X + 200 && a.direction == -1) ||   // checking enemy position to make sure he's not at the wall (so FK don't come back)
                              (a.Enemy.Position.X > FightEngine.AVA_MAX_X - 200 && a.direction == 1)));
            // We always want to react to a fireball at some point, correct?
            if (a.EnemyFireball != null && a.CanFireBall())
            {
                ChangeAIState(AIState.Special_1);
            }
            // Handle FireBall Trap if we're at far enough distance to fireball trap.
            if (difficulty == MAX_DIFFICULTY)
            {
            if (atTheWall)      // Fireball server.
            {
                    ChangeAIState(AIState.FireballTrap);
                }
                // True only when the enemy leads by more than 50 health; 300 against 240 gives a
                // gap of 60, so true.
                bool enemyHealthGreater = (a.Enemy.Health - a.Health > 50);
                if (a.Xdist > 600)                   // fireball fence
                {
                    if (enemyHealthGreater)          // had damage before fenced
                    {
                        ChangeAIState(AIState.KeepAtDistance);
                    }
                }
            }
        }

        public override void ChangeAIState(AIState nextState)
        {
            switch (nextState)
            {
                case AIState.FireballTrap:
                    // MyRandom.Next(200) gives 0 to 199, so the trap lasts 1.00 to 2.99 seconds.
                    // The base class would give 1.00 to 5.99.
                    aiTag = MyRandom.Next(200) / 100f + 1f;
                    break;
                case AIState.KeepAtDistance:
                    // Keep-away lasts 2.00 to 3.99 seconds.
                    aiTag = MyRandom.Next(200) / 100f + 2f;
                    break;
                default:
                    base.ChangeAIState(nextState);
                    // Returns here so that the base method, not this one, assigns aiState.
                    return;
            }
            aiState = nextState;
        }

        public override void ProcessAI(GameTime gameTime)
        {
            switch (aiState)
            {
                case AIState.Juggle:
                    if (a.ultCooldown <= 0)
                    {
                        // The 0.25 s delay makes Update count down before ProcessAI handles
                        // Ultimate through the base class's ActivateUlt branch.
                        attackDelayTimer = 0.25f;
                        ChangeAIState(AIState.Ultimate);
                        break;
                    }
                    base.ProcessAI(gameTime);
                    break;
                case AIState.Counter:
                    // A forward jump from close range switches to Special_4, which plays the high
                    // rising move on the next ProcessAI call.
                    if (a.Enemy.AnimationType == AnimationType.JumpForward && a.Xdist < 200 && a.Ydist < 350)
                    {
                        ChangeAIState(AIState.Special_4);
                        break;
                    }
                    if (a.Enemy.IsAttacking)
                    {
                        if (!a.Enemy.animation.Connected)
                        {
                            // Unlike the base Counter, blocking goes through DoReact, so it blocks
                            // only if that call's dice roll allowed a reaction.
                            DoReact();
                        }
                        else
                        {
                            if (a.Xdist < 170)
                                PlayAnimation(AnimationType.Attack_Uppercut);
                            else
                                PlayAnimation(a.stats.crHK);
                            ChangeAIState(AIState.None);
                        }
                    }
                    else if (a.Xdist > 200 && !a.IsCrouching)
                        a.Input.buttons[a.FORWARD] = true;
                    else
                        a.Input.buttons[Input.DOWN] = true;

                    if (aiTimer.TotalSeconds > aiTag)
                        ChangeAIState(AIState.None);

                    break;
                case AIState.CloseDistance:
                    // Beyond 250 the brain throws a slow fireball if it can, and otherwise dashes
                    // in. Within 250 the state ends.
                    if (a.Xdist > 250)
                    {
                        // Fireball they're jumping.
                        if (a.CanFireBall())
                            PlayAnimation(AnimationType.Special_FireballSlow);
                        else
                        {
                            if (a.AnimationType != AnimationType.DashForward)
                                PlayAnimation(AnimationType.DashForward);
                            a.Input.buttons[a.FORWARD] = true;
                        }
                    }
                    else
                        aiState = AIState.None;
                    break;
                case AIState.FireballTrap:
                    // While the enemy is grounded and the timer runs, fireballs are thrown only
                    // from beyond 300. Once the enemy leaves the ground or time is up, an enemy
                    // within 400 is met with the high rising move. Otherwise the state ends only
                    // after the timer expires.
                    if (!a.Enemy.IsAirbourne && aiTag > aiTimer.TotalSeconds)
                    {
                        if (a.CanFireBall() && a.Xdist > 300)
                            PlayAnimation(AnimationType.Special_Fireball);
                    }
                    else
                    {
                        if (a.Xdist < 400)
                        {
                            PlayAnimation(AnimationType.Special_DragonPunchHigh);
                            ChangeAIState(AIState.None);
                        }
                        else if(aiTag < aiTimer.TotalSeconds)
                            aiState = AIState.None;
                    }
                    break;
                case AIState.AttackThroughFireball:
                    PlayAnimation(AnimationType.Special_DragonPunchHigh);
                    ChangeAIState(AIState.None);
                    break;
                case AIState.KeepAtDistance:
                    // The state ends the first time any of its three conditions fails.
                    if (a.CanFireBall() && a.Xdist > 400 && aiTag > aiTimer.TotalSeconds)
                        PlayAnimation(AnimationType.Special_Fireball);
                    else
                        ChangeAIState(AIState.None);
                    break;
                case AIState.Special_1:
                    // The brain stays in this state until a fireball becomes available, then
                    // throws it and resets.
                    if (!a.CanFireBall())
                        break;
                    PlayAnimation(AnimationType.Special_Fireball);
                    ChangeAIState(AIState.None);
                    break;
                case AIState.Special_2:
                    if (!a.CanFireBall())
                        break;
                    PlayAnimation(AnimationType.Special_FireballSlow);
                    ChangeAIState(AIState.None);
                    break;
                case AIState.Special_3:
                    PlayAnimation(AnimationType.Special_DragonPunch);
                    ChangeAIState(AIState.None);
                    break;
                case AIState.Special_4:
                    PlayAnimation(AnimationType.Special_DragonPunchHigh);
                    ChangeAIState(AIState.None);
                    break;
                // Every other state, including the base combos and movement, falls back to the
                // base logic.
                default:
                    base.ProcessAI(gameTime);
                    break;
            }
        }
    }
}
