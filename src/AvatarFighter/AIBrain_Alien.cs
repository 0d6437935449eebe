/*
 * Chooses the Alien's special move for the pending AI state, either twin balls or a teleport kick,
 * and passes all other states to the base brain.
 */
using MyFightEngine;
using Microsoft.Xna.Framework;
using MyInput;

namespace AvatarFighter
{
    /// <summary>
    /// Implementation of the AIBrain's ProcessAI method to handle Alien's special moves.
    /// </summary>
    public class AIBrain_Alien : AIBrain
    {
        public AIBrain_Alien(Avatar av) : base(av)
        {
        }

        public override void ProcessAI(GameTime gameTime)
        {
            switch (aiState)
            {
                case AIState.Special_1:
                    // When no ball can be fired the state stays set, so this special is retried on
                    // the next call.
                    if (!a.CanFireBall())
                        break;
                    PlayAnimation(AnimationType.Alien_TwinBall);
                    aiState = AIState.None;
                    break;
                case AIState.Special_2:
                    if (!a.CanFireBall())
                        break;
                    PlayAnimation(AnimationType.Alien_TwinBall);
                    aiState = AIState.None;
                    break;
                case AIState.Special_3:
                    // The state is cleared only once the enemy stops jumping or no ball can fire;
                    // until then each call asks again for the upward twin ball.
                    if (a.Enemy.IsJumping && a.CanFireBall())
                        PlayAnimation(AnimationType.Alien_TwinBallUp);
                    else
                        aiState = AIState.None;
                    break;
                case AIState.Special_4:
                    PlayAnimation(AnimationType.Special_TeleportKick);
                    aiState = AIState.None;
                    break;
                default:
                    base.ProcessAI(gameTime);
                    break;
            }
        }
    }
}
