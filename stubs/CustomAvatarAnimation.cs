// Stands in for the XNA "Custom Avatar Animation" sample (with expressions): the clip data, its content reader
// (reads Content/anims/avatar.xnb, written by Content/anims/make_avatar_xnb.py) and a player that steps through the keyframes.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;

namespace CustomAvatarAnimation
{
    public struct AvatarKeyFrame
    {
        public int Bone;
        public TimeSpan Time;
        public Matrix Transform;

        public AvatarKeyFrame(TimeSpan time, int bone, Matrix transform)
        {
            Time = time;
            Bone = bone;
            Transform = transform;
        }
    }

    public struct AvatarExpressionKeyFrame
    {
        public TimeSpan Time;
        public AvatarExpression Expression;

        public AvatarExpressionKeyFrame(TimeSpan time, AvatarExpression expression)
        {
            Time = time;
            Expression = expression;
        }
    }

    public class CustomAvatarAnimationData
    {
        public string Name { get; private set; }
        public TimeSpan Length { get; private set; }
        public List<AvatarKeyFrame> Keyframes { get; private set; }
        public List<AvatarExpressionKeyFrame> ExpressionKeyframes { get; private set; }

        public CustomAvatarAnimationData(string name, TimeSpan length, List<AvatarKeyFrame> keyframes, List<AvatarExpressionKeyFrame> expressionKeyframes)
        {
            Name = name;
            Length = length;
            Keyframes = keyframes;
            ExpressionKeyframes = expressionKeyframes;
        }
    }

    // name, length (ticks), keyframes (bone, ticks, matrix) and expression keyframes (ticks, 5 bytes), each list sorted by time
    public class CustomAvatarAnimationDataReader : ContentTypeReader<CustomAvatarAnimationData>
    {
        protected override CustomAvatarAnimationData Read(ContentReader input, CustomAvatarAnimationData existingInstance)
        {
            string name = input.ReadString();
            TimeSpan length = TimeSpan.FromTicks(input.ReadInt64());
            List<AvatarKeyFrame> keyframes = new List<AvatarKeyFrame>();
            for (int i = input.ReadInt32(); i > 0; i--)
            {
                int bone = input.ReadInt32();
                TimeSpan time = TimeSpan.FromTicks(input.ReadInt64());
                keyframes.Add(new AvatarKeyFrame(time, bone, input.ReadMatrix()));
            }
            List<AvatarExpressionKeyFrame> expressions = new List<AvatarExpressionKeyFrame>();
            for (int i = input.ReadInt32(); i > 0; i--)
            {
                AvatarExpressionKeyFrame k = new AvatarExpressionKeyFrame();
                k.Time = TimeSpan.FromTicks(input.ReadInt64());
                k.Expression.Mouth = (AvatarMouth)input.ReadByte();
                k.Expression.LeftEye = (AvatarEye)input.ReadByte();
                k.Expression.RightEye = (AvatarEye)input.ReadByte();
                k.Expression.LeftEyebrow = (AvatarEyebrow)input.ReadByte();
                k.Expression.RightEyebrow = (AvatarEyebrow)input.ReadByte();
                expressions.Add(k);
            }
            return new CustomAvatarAnimationData(name, length, keyframes, expressions);
        }
    }

    public class CustomAvatarAnimationPlayer : CustomAvatarAnimationData
    {
        Matrix[] bones = new Matrix[AvatarRenderer.BoneCount];
        ReadOnlyCollection<Matrix> boneTransforms;
        AvatarExpression expression;
        TimeSpan currentTime;
        int currentKeyframe, currentExpressionKeyframe;

        public CustomAvatarAnimationPlayer(string name, TimeSpan length, List<AvatarKeyFrame> keyframes, List<AvatarExpressionKeyFrame> expressionKeyframes)
            : base(name, length, keyframes, expressionKeyframes)
        {
            boneTransforms = new ReadOnlyCollection<Matrix>(bones);
            CurrentPosition = TimeSpan.Zero;
        }

        public ReadOnlyCollection<Matrix> BoneTransforms { get { return boneTransforms; } }

        public AvatarExpression Expression { get { return expression; } }

        public TimeSpan CurrentPosition
        {
            get { return currentTime; }
            set
            {
                currentTime = value;
                currentKeyframe = currentExpressionKeyframe = 0;
                for (int i = 0; i < bones.Length; i++)
                    bones[i] = Matrix.Identity;
                expression = new AvatarExpression();
                Update(TimeSpan.Zero, false);
            }
        }

        public void Update(TimeSpan elapsed, bool loop)
        {
            TimeSpan time = currentTime + elapsed;
            if (time > Length)
            {
                if (loop)
                {
                    time = TimeSpan.FromTicks(time.Ticks % Length.Ticks);
                    currentKeyframe = currentExpressionKeyframe = 0;
                }
                else
                    time = Length;
            }
            currentTime = time;

            while (currentKeyframe < Keyframes.Count && Keyframes[currentKeyframe].Time <= currentTime)
            {
                bones[Keyframes[currentKeyframe].Bone] = Keyframes[currentKeyframe].Transform;
                currentKeyframe++;
            }
            while (currentExpressionKeyframe < ExpressionKeyframes.Count && ExpressionKeyframes[currentExpressionKeyframe].Time <= currentTime)
            {
                expression = ExpressionKeyframes[currentExpressionKeyframe].Expression;
                currentExpressionKeyframe++;
            }
        }
    }
}
