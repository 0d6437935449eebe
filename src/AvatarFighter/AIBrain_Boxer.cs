/*
 * Turns the Boxer's pending special AI state into a punch combo or a headbutt when the enemy is
 * within range and the matching cooldown has run out, and passes all other states to the base
 * brain. Specials 1 and 2 share backChargeCool, specials 3 and 4 share downChargeCool, and each
 * cooldown is reset to 1.0 when its move plays.
 */
using MyFightEngine;
using Microsoft.Xna.Framework;
using MyInput;

namespace AvatarFighter
{
    /// <summary>
    /// Implementation of the AIBrain's ProcessAI method to handle Boxer's special moves.
    /// </summary>
    public class AIBrain_Boxer : AIBrain
    {
        public AIBrain_Boxer(Avatar av)
            : base(av)
        {
            // Replaces the base brain's sweepComboMove with the Boxer's long punch combo.
            sweepComboMove = AnimationType.Special_PunchComboLong;
        }

        public override void ProcessAI(GameTime gameTime)
        {
            switch (aiState)
            {
                case AIState.Special_1:
                    if (a.Xdist > 400)
                        aiState = AIState.None;
                    else if (backChargeCool <= 0)
                    {
                        backChargeCool = 1.0f;
                        PlayAnimation(AnimationType.Special_PunchCombo);
                    }
                    // The state is cleared in every outcome, so a special refused for range or
                    // cooldown is dropped rather than retried. For example, at Xdist 300 with
                    // backChargeCool 0 the combo plays, and a Special_2 that comes before the
                    // cooldown falls back to 0 is discarded.
                    aiState = AIState.None;
                    break;
                case AIState.Special_2:
                    if (a.Xdist > 400)
                        aiState = AIState.None;
                    else if (backChargeCool <= 0)
                    {
                        backChargeCool = 1.0f;
                        PlayAnimation(AnimationType.Special_PunchComboLong);
                    }
                    aiState = AIState.None;
                    break;
                case AIState.Special_3:
                    if (a.Xdist > 200)
                        aiState = AIState.None;
                    else if (downChargeCool <= 0)
                    {
                        downChargeCool = 1.0f;
                        PlayAnimation(AnimationType.Special_Headbutt);
                    }
                    aiState = AIState.None;
                    break;
                case AIState.Special_4:
                    if (a.Xdist > 250)
                        aiState = AIState.None;
                    else if (downChargeCool <= 0)
                    {
                        downChargeCool = 1.0f;
                        PlayAnimation(AnimationType.Special_HeadbuttHeavy);
                    }
                    aiState = AIState.None;
                    break;
                default:
                    base.ProcessAI(gameTime);
                    break;
            }
        }
    }
}
