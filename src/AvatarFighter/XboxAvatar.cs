/*
 * Wraps an avatar renderer and a custom animation player so that a fighter from the fight engine
 * can be drawn as an Xbox avatar. The constructor builds the renderer through the Description
 * setter and loads one custom animation into slot 0. Each Update picks a facial expression from
 * the fighter's state, syncs the animation to the fighter's frame index when the engine marks a
 * render frame, and caches the bone transforms. Draw, Draw3 and DrawCharSelect then push lights,
 * camera and world matrices into the renderer and draw those cached bones. Game1.avatarsLoaded
 * counts live renderers and is raised in the Description setter and lowered in UnloadAvatar.
 */
namespace AvatarFighter
{
    using System;
    using System.Collections.Generic;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Content;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.GamerServices;
    using MyFightEngine;

    public class XboxAvatar
    {
        public enum EnemyType 
        { 
            Normal, 
            Short 
        }

        public Avatar avatar;
        public AvatarAnimation[] idleAnimations = new AvatarAnimation[4];
        public AvatarRenderer avatarRenderer;
        /// <summary>
        /// Holds 126 slots, but the shown code only ever writes and reads index 0.
        /// </summary>
        public CustomAvatarAnimation.CustomAvatarAnimationPlayer[] customAnimations = new CustomAvatarAnimation.CustomAvatarAnimationPlayer[126];
        public AvatarExpression customExpression;
        AvatarDescription avatarDescription;
        public Vector3 Position = Vector3.Zero;
        public Vector3 Rotation = Vector3.Zero;
        /// <summary>
        /// Uniform scale used by World, Draw, Draw3 and DrawCharSelect; SHWorld uses its own fixed
        /// scale of 2.
        /// </summary>
        public float Scale = 200f;
        public IList<Matrix> currentBoneTransforms;

		/// <summary>
		/// Works out to (1.2375, 1.2375, 1.0725), so the key light is brighter than 1.0 on every
		/// channel.
		/// </summary>
		private Vector3 lightColor = new Vector3(0.75f, 0.75f, 0.65f) * 1.65f;
		protected Vector3 regAmbientLightColor = new Vector3(0.45f, 0.45f, 0.55f);   
		public AnimationType currentType;

        /// <summary>
        /// The Description assignment must come before AmbientLightColor, because that property
        /// forwards to avatarRenderer, which only the Description setter creates.
        /// </summary>
        public XboxAvatar(AvatarDescription desc, Avatar fighter)
        {
            avatar = fighter;
            Description = desc;
            AmbientLightColor = regAmbientLightColor;    
            // View and Projection read FightEngine.Instance directly, so they are copied only when
            // an engine exists.
            if (FightEngine.Instance != null)
            {
                avatarRenderer.View = View;
                avatarRenderer.Projection = Projection;
            }

            InitAnims();
        }

        /// <summary>
        /// Lowers the live-avatar count only when a renderer exists and is not yet disposed, which
        /// keeps the count paired with the increment in the Description setter.
        /// </summary>
        public void UnloadAvatar()
        {
            if (avatarRenderer != null && !avatarRenderer.IsDisposed)
            {
                Game1.avatarsLoaded--;
                avatarRenderer.Dispose();
                avatarRenderer = null;
            }
        }

        private static TimeSpan ANIM_START_TIME = TimeSpan.FromSeconds(1/30f);
        /// <summary>
        /// Stores the player in slot 0 whatever type is passed.
        /// </summary>
        private void AssignCustomAnimation(AnimationType type, CustomAvatarAnimation.CustomAvatarAnimationPlayer anim)
        {
            customAnimations[0] = anim;
        }

        public void InitAnims()
        {
            // Loads the "anims/avatar" asset through the game's content manager and wraps its
            // name, length, keyframes and expression keyframes in a new player.
            CustomAvatarAnimation.CustomAvatarAnimationData data = Game1.Instance.Content.Load<CustomAvatarAnimation.CustomAvatarAnimationData>("anims/avatar");
            AssignCustomAnimation(AnimationType.JumpKick, new CustomAvatarAnimation.CustomAvatarAnimationPlayer(data.Name, data.Length, data.Keyframes, data.ExpressionKeyframes));            
        }

        /// <summary>
        /// Converts a frame index at 24 frames per second, so frame 48 becomes 2 seconds.
        /// </summary>
        private TimeSpan FrameToTimeSpan(int frame)
        {
            return TimeSpan.FromSeconds(frame / 24f);
        }

        public CustomAvatarAnimation.CustomAvatarAnimationPlayer PlayOtherAnimation(AnimationType type)
        {
            int animationIndex = 0;
            if (animationIndex < 0 || animationIndex >= customAnimations.Length)
            {
                throw new ArgumentOutOfRangeException("animationIndex");
            }

            // Snaps the player to the fighter's current frame only on frames the engine renders;
            // otherwise it keeps its position.
            if (FightEngine.renderFrame)
            {
                customAnimations[animationIndex].CurrentPosition = FrameToTimeSpan(this.avatar.animation.MayaFrameIdx);
  
            }
            currentType = type;
            return customAnimations[animationIndex];
        }

        /// <summary>
        /// Static, so the vertical offset applies to every avatar at once; it is subtracted in
        /// Update and used as the height in SHWorld.
        /// </summary>
        static int posYOff = 0;

        public void Update(GameTime gameTime)
        {
            bool doIt = FightEngine.renderFrame;

            // Expressions are checked in priority order: hurt or dead beats attacking, attacking
            // beats the win pose, and anything else is neutral.
            if (avatar.IsHurt || avatar.Dead)
            {
                this.customExpression.Mouth = AvatarMouth.OpenWide;
                this.customExpression.LeftEye = AvatarEye.Pain;
                this.customExpression.RightEye = AvatarEye.Pain;
                this.customExpression.LeftEyebrow = AvatarEyebrow.Concerned;
                this.customExpression.RightEyebrow = AvatarEyebrow.Concerned;
            }
            else if (avatar.IsAttacking)
            {
                this.customExpression.Mouth = AvatarMouth.Aggressive;
                this.customExpression.LeftEye = AvatarEye.Aggressive;
                this.customExpression.RightEye = AvatarEye.Aggressive;
                this.customExpression.LeftEyebrow = AvatarEyebrow.Concerned;
                this.customExpression.RightEyebrow = AvatarEyebrow.Concerned;
            }
            else if (avatar.AnimationType == AnimationType.Win)
            {
                this.customExpression.Mouth = AvatarMouth.Smile;
                this.customExpression.LeftEye = AvatarEye.Alert;
                this.customExpression.RightEye = AvatarEye.Alert;
                this.customExpression.LeftEyebrow = AvatarEyebrow.Angry;
                this.customExpression.RightEyebrow = AvatarEyebrow.Angry;
            }
            else
            {
                this.customExpression.Mouth = AvatarMouth.Neutral;
                this.customExpression.LeftEye = AvatarEye.Neutral;
                this.customExpression.RightEye = AvatarEye.Neutral;
                this.customExpression.LeftEyebrow = AvatarEyebrow.Neutral;
                this.customExpression.RightEyebrow = AvatarEyebrow.Neutral;
            }

            // Rescales elapsed time by 30/24, so a 1/30 s tick advances the player by 1/24 s, one
            // 24 fps animation frame per 30 Hz update.
            TimeSpan anim_time = TimeSpan.FromSeconds(gameTime.ElapsedGameTime.TotalSeconds * 30d / 24d);

            if (doIt)
            {
                this.customAnimations[0].CurrentPosition = this.FrameToTimeSpan(this.avatar.animation.MayaFrameIdx);
            }

            // Adds the fighter's wobble to X and negates Y when copying into world space, with Z
            // pinned to 0.
            this.Position = new Vector3(this.avatar.Position.X + avatar.wobble, -this.avatar.Position.Y-posYOff, 0);

            // Rotate the model according to the reported direction
            if (this.avatar.direction == -1 && this.avatar.AnimationType != AnimationType.Win)
                this.Rotation = new Vector3(0, MathHelper.PiOver2, 0);
            else
                this.Rotation = new Vector3(0, -MathHelper.PiOver2, 0);

            // Advances the player only on render frames, but bone transforms are still copied
            // every call, so draws always use the latest pose.
            if (doIt)
            {
                this.CustomAnimation.Update(anim_time, false);
            }
            this.currentBoneTransforms = this.CustomAnimation.BoneTransforms;
        }

        public Matrix World
        {
            get
            {
                return Matrix.CreateScale(this.Scale) * 
                    Matrix.CreateFromYawPitchRoll(this.Rotation.Y, this.Rotation.X, this.Rotation.Z) * 
                    Matrix.CreateTranslation(this.Position);
            }
        }

        /// <summary>
        /// Reuses the avatar's rotation and X/Z position, but uses a fixed scale of 2 and the
        /// static offset as height, dropping the fighter's own Y.
        /// </summary>
        public Matrix SHWorld
        {
            get
            {
                return Matrix.CreateScale(2f) *
                    Matrix.CreateFromYawPitchRoll(this.Rotation.Y, this.Rotation.X, this.Rotation.Z) *
                    Matrix.CreateTranslation(new Vector3(this.Position.X, -posYOff, this.Position.Z));
            }
        }

        public Matrix View
        {
            get { return FightEngine.Instance.view; }
        }

        public Matrix Projection
        {
            get { return FightEngine.Instance.projection; }
        }

        public AvatarDescription Description
        {
            get { return avatarDescription; }
            // Replacing the description first unloads any existing renderer, so the count is
            // decremented before being incremented again.
            set
            {
                if (avatarRenderer != null)
                {
                    UnloadAvatar();
                }
                Game1.avatarsLoaded++;
                // Only logs when more than two renderers are counted; the new renderer is still
                // created.
                if (Game1.avatarsLoaded > 2)
                {
                    Game1.Log("TOO many avatars!!");
                }

                avatarDescription = value;
                avatarRenderer = new AvatarRenderer(avatarDescription, true);
            }
        }

        /// <summary>
        /// These three properties read and write straight through to avatarRenderer and will throw
        /// if it has been unloaded and set to null.
        /// </summary>
        public Vector3 AmbientLightColor
        {
            get { return avatarRenderer.AmbientLightColor; }
            set { avatarRenderer.AmbientLightColor = value; }
        }

        public Vector3 LightColor
        {
            get { return avatarRenderer.LightColor; }
            set { avatarRenderer.LightColor = value; }
        }

        public Vector3 LightDirection
        {
            get { return avatarRenderer.LightDirection; }
            set { avatarRenderer.LightDirection = value; }
        }

        /// <summary>
        /// Logs the description bytes as a C# array initializer, 32 values per line, so 1000 bytes
        /// give 31 full lines and a final line of 8.
        /// </summary>
        public void PrintAvatar()
        {
            Game1.Log("byte[] description = new byte[" + avatarDescription.Description.Length + "] {");
            int index = 0;
            while (index < avatarDescription.Description.Length)
            {
                int count = 0;
                string s = "";
                while (((index + count) < avatarDescription.Description.Length) && count < 32)
                {
                    s += String.Format("{0},", avatarDescription.Description[index + count]);
                    count++;
                }
                index += count;
                Game1.Log(s);
            }
            Game1.Log("};");
        }

        /// <summary>
        /// Same as Draw, but with the view and projection supplied by the caller; the world
        /// translation comes from v.Translation.Z and the engine's camPos.X.
        /// </summary>
        public void Draw3(Matrix v, Matrix p)
        {
            Vector3 pos = this.Position;
            Vector3 rot = this.Rotation;

            // Yaw of the avatar as seen from the camera on the X/Z plane; it is added to the
            // facing rotation so the model turns with the camera.
            float lookYaw = (float)Math.Atan2(pos.Z - v.Translation.Z, pos.X - FightEngine.Instance.camPos.X) ;

            // The extra 3π/2 cancels the yaw of a model straight ahead: with dx = 0 and dz > 0,
            // lookYaw is π/2 and the sum is 2π, a full turn.
            Matrix world = Matrix.CreateScale(Scale) * Matrix.CreateFromYawPitchRoll(rot.Y + lookYaw + 3 * MathHelper.PiOver2, rot.X, rot.Z) *
                Matrix.CreateTranslation(pos);

            // Drawing is skipped until a renderer exists and Update has cached bone transforms at
            // least once.
            if (avatarRenderer != null && currentBoneTransforms != null)
            {
                // Draw the model
                this.avatarRenderer.LightColor = lightColor;
                // Lights are reset on each draw because DrawCharSelect may have left a different
                // ambient color on the shared renderer.
                this.avatarRenderer.LightDirection = FightEngine.lightDir;
                this.avatarRenderer.AmbientLightColor = AmbientLightColor;
                this.avatarRenderer.Projection = p;
                this.avatarRenderer.World = world;
                this.avatarRenderer.View = v;
                this.avatarRenderer.Draw(currentBoneTransforms, customExpression);
            }
        }

        /// <summary>
        /// Builds its own world matrix with camera-relative yaw instead of using the World
        /// property, then draws with the engine's view and projection.
        /// </summary>
        public void Draw()
        {
            Vector3 pos = this.Position;
            Vector3 rot = this.Rotation;

            float lookYaw = (float)Math.Atan2(pos.Z - this.View.Translation.Z, pos.X - FightEngine.Instance.camPos.X);

            Matrix world = Matrix.CreateScale(Scale) *
                Matrix.CreateFromYawPitchRoll(rot.Y + lookYaw + 3 * MathHelper.PiOver2, rot.X, rot.Z) *
                Matrix.CreateTranslation(pos);

            if (avatarRenderer != null && currentBoneTransforms != null)
            {
                // Draw the model
                this.avatarRenderer.LightColor = lightColor;
                this.avatarRenderer.LightDirection = FightEngine.lightDir;
                this.avatarRenderer.AmbientLightColor = AmbientLightColor;
                this.avatarRenderer.Projection = Projection;
                this.avatarRenderer.World = world;
                this.avatarRenderer.View = View;
                this.avatarRenderer.Draw(currentBoneTransforms, customExpression);
            }
        }

        /// <summary>
        /// Always slot 0, the player that InitAnims assigns and Update advances.
        /// </summary>
        public CustomAvatarAnimation.CustomAvatarAnimationPlayer CustomAnimation
        {
            get
            {
                return customAnimations[0];
            }
        }

        /// <summary>
        /// Facing comes only from dir, with no fighter rotation and no camera yaw, so the pose
        /// matches the menu side: -1 gives +π/2, anything else gives -π/2.
        /// </summary>
        public void DrawCharSelect(Matrix v, Matrix p, int dir)
        {
            Vector3 pos = this.Position;
            Vector3 rot =  (dir == -1 ? new Vector3(0, MathHelper.PiOver2, 0) : new Vector3(0, -MathHelper.PiOver2, 0));
            Matrix world = Matrix.CreateScale(Scale) * Matrix.CreateFromYawPitchRoll(rot.Y, 0, 0) * Matrix.CreateTranslation(pos);

            if (avatarRenderer != null && currentBoneTransforms != null)
            {
                // Draw the model
                this.avatarRenderer.LightColor = lightColor;
                this.avatarRenderer.LightDirection = FightEngine.lightDir;
                // In trial mode, a character that CharacterMenu reports as locked gets a strongly
                // negative ambient color instead of the regular one; unlocked ones and full mode
                // use the regular color.
                if (Game1.isTrial)
                {
                    if (!Menus.CharacterMenu.LockedCharacter(avatar.stats.character))
                        this.avatarRenderer.AmbientLightColor = regAmbientLightColor;
                    else
                        this.avatarRenderer.AmbientLightColor = new Vector3(-10000, -10000, -10000);
                }
                else
                {
                    this.avatarRenderer.AmbientLightColor = regAmbientLightColor;
                }

                this.avatarRenderer.Projection = p;
                this.avatarRenderer.World = world;
                this.avatarRenderer.View = v;
                this.avatarRenderer.Draw(currentBoneTransforms, customExpression);
            }
        }
    }
}
