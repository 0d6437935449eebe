/*
 * Plays frame-based fighter animations timed at a fixed 30 frames per second. All instances share
 * one static table that maps each animation type to its frame array, and that table is loaded from
 * a text file the first time an instance is built. Each instance keeps its own elapsed time and
 * hit flags. Update advances that time and then loops or clamps it, and the current-frame
 * accessors turn the time into an index to fetch that frame's collision boxes, hit area, damage
 * and texture. Write and Read carry an instance's state over a network packet in matching order,
 * and EqualCheck compares the same fields.
 */
using System;
using MyFightEngine;

namespace AvatarFighter
{
    public class MyAnimation
    {
        public const int AnimationFPS = 30;
        public const float SpriteScale = 0.75f;

        public bool threwAttack, justBlocked, blocked, justHit;
        public System.TimeSpan animTime;
        public AnimationType type;

        /// <summary>
        /// Shared by every instance and filled once by ReadXML; all frame accessors index into it
        /// by type, so asking for a type absent from the file throws KeyNotFoundException.
        /// </summary>
        static System.Collections.Generic.Dictionary<AnimationType, Frame[]> animations;
        /// <summary>
        /// Hit-pause timer: -1 means no contact yet, and from 0 upward it counts seconds since
        /// contact, advanced by Update.
        /// </summary>
        public float _connected = -1f;

        /// <summary>
        /// Copies per-instance state only; the shared animation table is not touched, so it must
        /// already be loaded for the copy's frame accessors to work.
        /// </summary>
        public MyAnimation(MyAnimation src)
        {
            this.threwAttack = src.threwAttack;
            this._connected = src._connected;
            this.justBlocked = src.justBlocked;
            this.blocked = src.blocked;
            this.justHit = src.justHit;
            this.animTime = src.animTime;
            this.type = src.type;
        }

        public bool Connected
        {
            get { return _connected >= 0; }
            // Setting true restarts the hit-pause timer at 0 even if it was already running;
            // setting false turns it off.
            set { this._connected = value ? 0 : -1; }
        }
        bool looping
        {
            get
            {
                // Types listed here, plus the idle range below, restart from zero in Update
                // instead of holding on their last frame; the idle check relies on Idle_Mike
                // through Idle_Li being contiguous in the enum.
                switch (type)
                {
                    // loop
                    case AnimationType.MoveForward:
                    case AnimationType.MoveBackward:
                    case AnimationType.Stance_Mid:
                    case AnimationType.Stance_Low:
                    case AnimationType.Special_Ball:
                    case AnimationType.Special_BallLight:
                    case AnimationType.Flip:
                    case AnimationType.DashForward:
                    case AnimationType.Hit_SuperThrown:
                        return true;
                }

                // always loop idle animations
                if (this.type >= AnimationType.Idle_Mike && this.type <= AnimationType.Idle_Li)
                    return true;


                return false;
            }
        }

        /// <summary>
        /// True for throws, being thrown and the listed specials; the shoulder charge counts only
        /// while Connected is false, so its value flips once that hit lands.
        /// </summary>
        public bool ignoreMinDistance
        {
            get
            {
                switch (type)
                {
                    case AnimationType.Special_Ball:
                    case AnimationType.Special_BallLight:
                    case AnimationType.Special_YangKickLight:
                    case AnimationType.Special_FlyingKick:
                    case AnimationType.Throw:
                    case AnimationType.SuperThrow:
                    case AnimationType.Hit_SuperThrown:
                    case AnimationType.Hit_Thrown:
                        return true;
                    case AnimationType.Jeffy_ShoulderCharge:
                    case AnimationType.Jeffy_ShoulderChargeLight:
                        return !Connected;
                }
                return false;
            }
        }
        /// <summary>
        /// Any type not listed here reports true; the listed specials, ultimates, hit reactions,
        /// falls and Dead report false.
        /// </summary>
        public bool cancelOnLanding
        {
            get
            {
                switch (type)
                {
                    case AnimationType.Special_DragonPunch:
                    case AnimationType.Special_DragonPunchHigh:
                    case AnimationType.Special_WireKick:
                    case AnimationType.Special_WireKickLight:
                    case AnimationType.Special_DivingKick:
                    case AnimationType.Special_DivingKickLong:
                    case AnimationType.Special_Ball:
                    case AnimationType.Special_BallLight:
                    case AnimationType.Special_Headbutt:
                    case AnimationType.Special_HeadbuttHeavy:
                    case AnimationType.Special_TeleportKickFake:
                    case AnimationType.Special_TornadoKickLight:
                    case AnimationType.Special_TornadoKickHeavy:
                    case AnimationType.Special_YangKickLight:
                    case AnimationType.Special_YangKick:
                    case AnimationType.Special_FlyingKick:
                    case AnimationType.Ultimate_Jeffy:
                    case AnimationType.Ultimate_Boxer:
                    case AnimationType.Ultimate_Li:
                    case AnimationType.Ultimate_Alien:
                    case AnimationType.Ultimate_SomeGirl:
                    case AnimationType.Ultimate_Stomp:
                    case AnimationType.Ultimate_Meteor:
                    case AnimationType.Flip:
                    case AnimationType.SuperThrow:
                    case AnimationType.Hit_SuperThrown:
                    case AnimationType.Hit_Thrown:
                    case AnimationType.Hit_High_Short:
                    case AnimationType.Hit_Mid_Short:
                    case AnimationType.Hit_High:
                    case AnimationType.Hit_Mid:
                    case AnimationType.Hit_Stun:
                    case AnimationType.Hit_Swept:
                    case AnimationType.Fall:
                    case AnimationType.FallQuickRise:
                    case AnimationType.Dead:
                        return false;
                }
                return true;
            }
        }
        public System.TimeSpan AnimTimeLength
        {
            // Frame count divided by 30, for example 45 frames give 1.5 seconds.
            get { return System.TimeSpan.FromSeconds(animations[type].Length / (float)AnimationFPS); }
        }
        public int AnimFrameLength
        {
            get { return animations[type].Length; }
        }

        #region current frame accessors
        public int CurrFrame
        {
            get
            {
                // Truncates elapsed seconds times 30 and clamps to the last frame: 0.5 s gives
                // frame 15, and a 10-frame animation holds it at 9.
                return (int)Microsoft.Xna.Framework.MathHelper.Clamp((float)(animTime.TotalSeconds * AnimationFPS), 0.0f, AnimFrameLength - 1);
            }
            // Inverse mapping: frame 15 sets animTime to 0.5 s, the start of that frame.
            set { animTime = System.TimeSpan.FromSeconds(value / (float)AnimationFPS); }
        }
        public Microsoft.Xna.Framework.Rectangle Collision
        {
            get { return animations[type][CurrFrame].collision; }
        }
        public Microsoft.Xna.Framework.Rectangle Collision2
        {
            get { return animations[type][CurrFrame].collision2; }
        }
        public int Damage
        {
            get { return animations[type][CurrFrame].damage; }
        }
        public Microsoft.Xna.Framework.Rectangle HitArea
        {
            get { return animations[type][CurrFrame].hitArea; }
        }
        public int MayaFrameIdx
        {
            get { return animations[type][CurrFrame].mayaFrameIdx; }
        }
        public Microsoft.Xna.Framework.Graphics.Texture2D Texture
        {
            get { return animations[type][CurrFrame].texture; }
        }
        #endregion

        /// <summary>
        /// Loads the shared table on the first construction; later instances reuse it.
        /// </summary>
        public MyAnimation(AnimationType type)
        {
            this.type = type;
            animTime = System.TimeSpan.Zero;

            if (animations == null) InitAnims();
        }

        void AddAnimation(AnimationType type, Frame[] frames)
        {
            animations.Add(type, frames);
        }

        public static void InitAnims()
        {
            ReadXML("Content/animations.txt");
        }

        /// <summary>
        /// Field order must match Read exactly, since the packet carries no field names; type is
        /// sent as a byte, so its numeric value must fit in one.
        /// </summary>
        public void Write(Microsoft.Xna.Framework.Net.PacketWriter pw)
        {
            pw.Write(threwAttack);
            pw.Write(_connected);
            pw.Write(justBlocked);
            pw.Write(justHit);
            pw.Write(animTime.TotalSeconds);
            pw.Write((byte)type);
        }
        /// <summary>
        /// Compares the same six fields that Write sends; animTime is compared exactly, so states
        /// one tick apart count as different.
        /// </summary>
        public bool EqualCheck(MyAnimation a)
        {
            if (threwAttack != a.threwAttack)
                return false;
            if (_connected != a._connected)
                return false;
            if (justBlocked != a.justBlocked)
                return false;
            if (justHit != a.justHit)
                return false;
            if (animTime != a.animTime)
                return false;
            if (type != a.type)
                return false;
            return true;
        }
        /// <summary>
        /// A type byte not present in the loaded table is ignored and the previous type kept, so
        /// the frame accessors are not pointed at a missing key.
        /// </summary>
        public void Read(Microsoft.Xna.Framework.Net.PacketReader pr)
        {
            threwAttack = pr.ReadBoolean();
            _connected = pr.ReadSingle();
            justBlocked = pr.ReadBoolean();
            justHit = pr.ReadBoolean();
            animTime = System.TimeSpan.FromSeconds(pr.ReadDouble());
            AnimationType readType = (AnimationType)pr.ReadByte();
            if (animations != null && animations.ContainsKey(readType))
                type = readType;
        }

        /// <summary>
        /// Expects, per animation, a line with the exact enum name (case-sensitive), a line with
        /// its FPS, then one comma-separated line per frame: texture name, damage, then three
        /// rectangle fields. A line without a comma ends that frame list.
        /// </summary>
        static void ReadXML(string file)
        {
            int totalFrames = 0;
            System.Collections.Generic.Dictionary<AnimationType, Frame[]> animList = new System.Collections.Generic.Dictionary<AnimationType, Frame[]>();
            using (System.IO.StreamReader sr = new System.IO.StreamReader(file))
            {
                string line = null;
                int animFPS = 0;
                line = sr.ReadLine();
                while (line != null)
                {
                    AnimationType type;
                    System.Collections.Generic.List<Frame> frames = new System.Collections.Generic.List<Frame>();
                    try
                    {
                        type = (AnimationType)Enum.Parse(typeof(AnimationType), line, false);
                        line = sr.ReadLine();
                        animFPS = Int32.Parse(line);
                        string[] p;
                        do
                        {
                            line = sr.ReadLine();
                            if (line == null) break;
                            try
                            {
                                p = line.Split(',');
                            }
                            catch { break; }
                            // The loop exits leaving line holding this comma-less line, so the
                            // outer loop parses it as the next animation name.
                            if (p.Length <= 1) break;

                            string[] col, col2, hit;
                            col = p[2].Split(new char[] { ':', ' ', '}' });
                            col2 = p[3].Split(new char[] { ':', ' ', '}' });
                            hit = p[4].Split(new char[] { ':', ' ', '}' });
                            //col[2] = X, [4] = Y, [6] = W, [8] = H
                            frames.Add(new Frame(p[0], Int32.Parse(p[1]),
                                new Microsoft.Xna.Framework.Rectangle(Int32.Parse(col[2]), Int32.Parse(col[4]), Int32.Parse(col[6]), Int32.Parse(col[8])),
                                new Microsoft.Xna.Framework.Rectangle(Int32.Parse(col2[2]), Int32.Parse(col2[4]), Int32.Parse(col2[6]), Int32.Parse(col2[8])),
                                new Microsoft.Xna.Framework.Rectangle(Int32.Parse(hit[2]), Int32.Parse(hit[4]), Int32.Parse(hit[6]), Int32.Parse(hit[8])),
                                animFPS));
                            totalFrames++;
                        } while (p.Length > 1);
                        // Added only after the whole frame block parses; a parse failure anywhere,
                        // or a repeated type making Add throw, drops the frames gathered for this
                        // animation.
                        animList.Add(type, frames.ToArray());
                    }
                    catch
                    {  // if anything goes wrong, just read next line
                        // Advancing one line lets the outer loop move past a line that failed to
                        // parse.
                        line = sr.ReadLine();
                    }
                }
            }
            // The table is replaced as a whole after the file is read, so a dropped block leaves
            // its type missing rather than half-filled.
            animations = animList;
        }
        /// <summary>
        /// Prints each loaded animation name and then its frames to the console as text.
        /// </summary>
        public static void WriteXML()
        {
            foreach (System.Collections.Generic.KeyValuePair<AnimationType, Frame[]> pair in animations)
            {
                Console.WriteLine(pair.Key);
                foreach (Frame f in pair.Value)
                    Console.Write(string.Format("{0}, {1}, {2}, {3}, {4}\n", f.texFile, f.damage, f.hitArea, f.collision, f.collision2));

            }
        }
        /// <summary>
        /// Returns false only when a non-looping animation whose type sorts before Dead in the enum
        /// has reached its end; Dead and later types hold their last frame and keep returning true.
        /// </summary>
        public bool Update(System.TimeSpan elapsedTime)
        {
            // update connected time for hit pause
            if (_connected >= 0)
                _connected += (float)elapsedTime.TotalSeconds;

            animTime += elapsedTime;

            if (animTime >= AnimTimeLength)
            {
                // reset if looping animation
                if (looping)
                {
                    // Restarting at zero drops any overshoot past the end.
                    animTime = System.TimeSpan.Zero;
                }
                else   // else, clamp to max time
                {
                    // Clamping keeps CurrFrame on the last frame.
                    animTime = AnimTimeLength;
                    if (type < AnimationType.Dead)    // then end the animation (once done)
                        return false;
                }
            }

            return true;
        }
    }
}
