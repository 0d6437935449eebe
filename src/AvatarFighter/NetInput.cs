/*
 * Adds an approved flag to the shared Input button state, and groups per-frame network data: a
 * frame number, a fight-engine snapshot and two pairs of player inputs.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Input;

namespace AvatarFighter
{
    public class NetInput : MyInput.Input
    {
        public bool approved;

        public NetInput(PlayerIndex p) :base(p)
        {
            approved = false;
        }

        public NetInput() : base()
        {
            approved = false;
        }

        public NetInput(MyInput.Input input) : base(input)
        {
            approved = false;
        }

        /// <summary>
        /// Copies only the approved flag and the 22 button slots through toInt; this instance keeps
        /// its own sticks, triggers and playerIndex.
        /// </summary>
        public void CopyFrom(NetInput input)
        {
            approved = input.approved;
            toInt = input.toInt;
        }
    }

}

namespace AvatarFighter
{
    public class NetFrameState2
    {
        public MyFightEngine.FightEngine postState;
        public int frame;
        public MyInput.Input p1Input;
        public MyInput.Input p2Input;

        public MyInput.Input p_p1Input;
        public MyInput.Input p_p2Input;
    }
}
