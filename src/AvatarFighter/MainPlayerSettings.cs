using System;
using System.IO;
using Microsoft.Xna.Framework.Storage;
using MyFightEngine;

namespace AvatarFighter
{
    public struct MainPlayerSettings
    {
        public const int VERSION = 1;

        const string SETTINGSFILE = "settings.dat";

        public bool sfxDisabled;
        public bool musicDisabled;
        public AIBrain.AI_Difficulty difficulty;

        public int specialA;
        public int specialB;
        public int ultimate;
        public CharacterType moveSet;

        public int LP, HP, LK, HK;

        public MyLeaderboardEntry leaderboardInfo;

        public static MainPlayerSettings DefaultSettings = new MainPlayerSettings()
        {
            sfxDisabled = false,
            musicDisabled = false,
            specialA = 0,
            specialB = 1,
            ultimate = 0,
            moveSet = CharacterType.Abe,
            difficulty = AIBrain.AI_Difficulty.Normal,
            LP = MyInput.Input.X,
            HP = MyInput.Input.Y,
            LK = MyInput.Input.A,
            HK = MyInput.Input.B,
        };

        public void UpdatePlayer(Player p)
        {
            p.specialA = specialA;
            p.specialB = specialB;
            p.ultimate = ultimate;
            p.LP = LP;
            p.HP = HP;
            p.LK = LK;
            p.HK = HK;
            p.moveSet = moveSet;
            AIBrain.DIFFICULTYSETTING = difficulty;
        }

        public void UpdateFromPlayer(Player p)
        {
            specialA = p.specialA;
            specialB = p.specialB;
            ultimate = p.ultimate;
            moveSet = p.moveSet;
            LP = p.LP;
            HP = p.HP;
            LK = p.LK;
            HK = p.HK;
            difficulty = AIBrain.DIFFICULTYSETTING;
        }

        public static void VerifySettings(ref MainPlayerSettings mps)
        {
            bool valid = true;
            if (mps.specialA < 0 || mps.specialA >= SpecialMove.moves.Length)
                valid = false;

            if (mps.specialB < 0 || mps.specialB >= SpecialMove.moves.Length)
                valid = false;

            if (mps.ultimate < 0 || mps.ultimate >= SpecialMove.ultimates.Length)
                valid = false;

            if (mps.moveSet < 0 || ((int)mps.moveSet) >= 9)
                valid = false;
            if (mps.LP < MyInput.Input.A || mps.LP > MyInput.Input.RBUMPER)
                valid = false;
            if (mps.HP < MyInput.Input.A || mps.HP > MyInput.Input.RBUMPER)
                valid = false;
            if (mps.LK < MyInput.Input.A || mps.LK > MyInput.Input.RBUMPER)
                valid = false;
            if (mps.HK < MyInput.Input.A || mps.HK > MyInput.Input.RBUMPER)
                valid = false;

            if (!valid)
            {
                mps = DefaultSettings;
            }
        }

        public static MainPlayerSettings ReadSettings(StorageContainer container)
        {
            MainPlayerSettings mps = DefaultSettings;
            try
            {
                if (container.FileExists(SETTINGSFILE))
                {
                    using (Stream stream = container.OpenFile(SETTINGSFILE, FileMode.Open))
                    {
                        using (BinaryReader br = new BinaryReader(stream))
                        {
                            int version = br.ReadInt32();

                            mps.sfxDisabled = br.ReadBoolean();
                            mps.musicDisabled = br.ReadBoolean();
                            mps.difficulty = (AIBrain.AI_Difficulty)br.ReadByte();

                            mps.specialA = br.ReadInt32();
                            mps.specialB = br.ReadInt32();
                            mps.ultimate = br.ReadInt32();
                            mps.moveSet = (CharacterType)br.ReadByte();
                            mps.LP = br.ReadInt32();
                            mps.HP = br.ReadInt32();
                            mps.LK = br.ReadInt32();
                            mps.HK = br.ReadInt32();
                            VerifySettings(ref mps);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Game1.Log(string.Format("error reading settings {0}", e.Message));
                return DefaultSettings;
            }
            return mps;
        }
        public static void WriteSettings(StorageContainer container, MainPlayerSettings settings)
        {
            try
            {
                using (Stream stream = container.CreateFile(SETTINGSFILE))
                {
                    using (BinaryWriter bw = new BinaryWriter(stream))
                    {
                        bw.Write(MainPlayerSettings.VERSION);
                        bw.Write(settings.sfxDisabled);
                        bw.Write(settings.musicDisabled);
                        bw.Write((byte)settings.difficulty);

                        bw.Write(settings.specialA);
                        bw.Write(settings.specialB);
                        bw.Write(settings.ultimate);
                        bw.Write((byte)settings.moveSet);
                        bw.Write(settings.LP);
                        bw.Write(settings.HP);
                        bw.Write(settings.LK);
                        bw.Write(settings.HK);
                        bw.Flush();
                    }
                }
            }
            catch (Exception e)
            {
                Game1.Log(string.Format("error Write settings {0}", e.Message));
            }

        }
    }
}
