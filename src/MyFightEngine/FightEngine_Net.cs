/*
 * A network fight engine, built from an existing engine through the base constructor; its particle
 * and state-change overrides have empty bodies.
 */
using Microsoft.Xna.Framework;

namespace MyFightEngine
{
    public class FightEngine_Net : FightEngine
    {
        public bool isOnline;

        public FightEngine_Net(FightEngine src) : base(src)
        {
        }

        public override void TriggerParticle(ParticleType type, Vector2 pos)
        {
        }

        public override void ChangeState(FightState nextState)
        {
        }
    }
}
