using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;
using MyFightEngine;
using Microsoft.Xna.Framework.Storage;
using System.IO;

namespace AvatarFighter
{
    public class Player
    {
        public bool autoBlock;

        public SignedInGamer gamer;
        public NetworkGamer netGamer;
        public Avatar myAvatar;
        public MyInput.Input Input;
        public MyInput.Input PrevInput;

        public int LP = MyInput.Input.X;
        public int HP = MyInput.Input.Y;
        public int LK = MyInput.Input.A;
        public int HK = MyInput.Input.B;
        public AvatarDescription description;
        public int playerNum;

        public int specialA;
        public int specialB;
        public int ultimate;
        public CharacterType moveSet;

        public SpecialMove[] GetSpecials
        {
            get
            {
                return SpecialMove.IsDupeInputs(this) ?
                    new SpecialMove[] { 
                                new SpecialMove(SpecialMove.moves[specialA], AttackButton.Punch), 
                                new SpecialMove(SpecialMove.moves[specialB], AttackButton.Kick) } :

                    new SpecialMove[] {
                                SpecialMove.moves[specialA], 
                                SpecialMove.moves[specialB] };
            }
        }

        public Player(Player src)
        {
            autoBlock = src.autoBlock;
            gamer = src.gamer;
            netGamer = src.netGamer;
            myAvatar = src.myAvatar;
            Input = src.Input;
            PrevInput = src.PrevInput;
            description = src.description;
            playerNum = src.playerNum;
            specialA = src.specialA;
            specialB = src.specialB;
            ultimate = src.ultimate;
            moveSet = src.moveSet;
            LP = src.LP;
            HP = src.HP;
            LK = src.LK;
            HK = src.HK;
        }

        public Avatar MyAvatar
        {
            get { return myAvatar; }
            set { myAvatar = value; }
        }

        public string Gamertag
        {
            get 
            {
                if (netGamer != null)
                    return netGamer.Gamertag;
                if (gamer != null)
                    return gamer.Gamertag; 
                return "custom";
            }
        }

        public PlayerIndex PlayerIndex
        {
            get
            {
                if (gamer != null)
                    return gamer.PlayerIndex;
                return (PlayerIndex)(-1);
            }
        }
        public Player(SignedInGamer gmr) : this()
        {
            gamer = gmr;
            Input = new MyInput.Input(gamer.PlayerIndex);
            AsyncCallback getDescCb = GetDescCallback;
            try
            {
                AvatarDescription.BeginGetFromGamer(gmr, getDescCb, null);
            }
            catch (Exception e)
            {
                description = AvatarDescription.CreateRandom();
                Game1.Instance.errorMsg = "Unable to load avatar description.  Reason: " + e.Message;
            }
        }

        const string STATSFILE = "stats.dat";

        public void ReadNetStats(StorageContainer container)
        {
            MyLeaderboardEntry mle = MyLeaderboardEntry.Empty;

            try
            {
                if (container.FileExists(STATSFILE))
                {
                    using (Stream stream = container.OpenFile(STATSFILE, FileMode.Open))
                    {
                        using (BinaryReader br = new BinaryReader(stream))
                        {
                            int version = br.ReadInt32();
                            mle = MyLeaderboardEntry.Read(br);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Game1.Log(string.Format("error reading settings {0}", e.Message));
                mle = MyLeaderboardEntry.Empty;
            }

            mle.gamertag = Game1.Player.Gamertag;
            mle.when = DateTime.UtcNow;
            mle.isLocal = true;

            Game1.MainPlayerSettings.leaderboardInfo = mle;
            Leaderboards.AddUser(mle);
        }

        public void WriteNetStats(StorageContainer container)
        {
            try
            {
                using (Stream stream = container.CreateFile(STATSFILE))
                {
                    using (BinaryWriter bw = new BinaryWriter(stream))
                    {
                        bw.Write(MainPlayerSettings.VERSION);
                        Game1.MainPlayerSettings.leaderboardInfo.Write(bw);
                        bw.Flush();
                    }
                }
            }
            catch (Exception e)
            {
                Game1.Log(string.Format("error Write settings {0}", e.Message));
            }
        }




        public bool NewPress(int btn)
        {
            if (Input.buttons[btn] && !PrevInput.buttons[btn])
                return true;
            return false;
        }

        public void GetDescCallback(IAsyncResult target)
        {
            try
            {
                description = AvatarDescription.EndGetFromGamer(target);
            }
            catch (Exception e)
            {
                Game1.Instance.errorMsg = "Unable to load avatar description.  Reason: " + e.Message;
            }
        }


        public Player()
        {
            specialA = 0;
            specialB = 1;
            Input = new MyInput.Input();
            PrevInput = new MyInput.Input();
            description = AvatarDescription.CreateRandom();
        }
        public Player(PlayerIndex index):this()
        {
            Input = new MyInput.Input(index);
            PrevInput = new MyInput.Input(index);
        }
        public void UpdateInput(Microsoft.Xna.Framework.GameTime gameTime)
        {
            PrevInput.CopyFrom(Input);
            Input.Update();
        }
    }
}
