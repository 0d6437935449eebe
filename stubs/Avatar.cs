// Stands in for the XNA 4.0 Xbox avatar API (Microsoft.Xna.Framework.Avatar.dll, namespace GamerServices):
// descriptions are plain bytes (stable per gamertag), and the renderer draws a flat-coloured box of the avatar's height.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework.GamerServices
{
    public class AvatarDescription
    {
        const int Size = 1021;
        byte[] data;

        public AvatarDescription(byte[] data)
        {
            this.data = data;
        }

        public byte[] Description { get { return data; } }

        public bool IsValid { get { return data != null && data.Length == Size; } }

        public float Height { get { return MyFightEngine.Avatar.MinAvatarHeight + data[0] / 255f * 0.25442278f; } }

        static AvatarDescription FromRandom(Random r)
        {
            byte[] b = new byte[Size];
            r.NextBytes(b);
            return new AvatarDescription(b);
        }

        public static AvatarDescription CreateRandom()
        {
            return FromRandom(new Random());
        }

        /// <summary>
        /// Unlike XNA, which gets the gamer's own avatar from Xbox LIVE, this completes at once
        /// with random bytes seeded from the gamertag, so one tag gives the same description on
        /// every call; the seed wraps on overflow, e.g. tag "A" gives 17 * 31 + 65 = 592.
        /// </summary>
        public static IAsyncResult BeginGetFromGamer(Gamer gamer, AsyncCallback callback, object state)
        {
            int seed = 17;
            foreach (char c in gamer.Gamertag)
                seed = seed * 31 + c;
            return DoneResult.Complete(FromRandom(new Random(seed)), callback, state);
        }

        public static AvatarDescription EndGetFromGamer(IAsyncResult result)
        {
            return (AvatarDescription)((DoneResult)result).Result;
        }
    }

    public enum AvatarMouth { Neutral, OpenWide, Aggressive, Smile }
    public enum AvatarEye { Neutral, Pain, Aggressive, Alert }
    public enum AvatarEyebrow { Neutral, Angry, Concerned }

    public struct AvatarExpression
    {
        public AvatarMouth Mouth;
        public AvatarEye LeftEye, RightEye;
        public AvatarEyebrow LeftEyebrow, RightEyebrow;
    }

    public class AvatarAnimation
    { }

    public class AvatarRenderer : IDisposable
    {
        public const int BoneCount = 71;

        public Matrix World = Matrix.Identity, View = Matrix.Identity, Projection = Matrix.Identity;
        public Vector3 AmbientLightColor, LightColor, LightDirection = Vector3.Down;

        AvatarDescription description;
        BasicEffect effect;
        VertexPositionNormalTexture[] box;

        /// <summary>
        /// useLoadingEffect is ignored and the box draws at once, where XNA shows a loading effect
        /// until the avatar's assets are ready.
        /// </summary>
        public AvatarRenderer(AvatarDescription description, bool useLoadingEffect)
        {
            this.description = description;
        }

        public bool IsDisposed { get; private set; }

        // a box 0.5 wide, 0.4 deep and Height tall standing on the origin; the root bone moves it
        public void Draw(IList<Matrix> bones, AvatarExpression expression)
        {
            // The expression and every bone but the first are ignored, unlike XNA, which skins the
            // whole avatar and animates its face.
            GraphicsDevice device = AvatarFighter.Game1.Instance.GraphicsDevice;
            if (effect == null)
            {
                effect = new BasicEffect(device);
                box = new VertexPositionNormalTexture[36];
                Vector3 size = new Vector3(0.25f, description.Height, 0.2f);
                Vector3[] n = { Vector3.Right, Vector3.Left, Vector3.Up, Vector3.Down, Vector3.Backward, Vector3.Forward };
                for (int f = 0; f < 6; f++)
                {
                    Vector3 u = new Vector3(n[f].Y, n[f].Z, n[f].X), v = Vector3.Cross(n[f], u);
                    Vector3[] c = { n[f] - u - v, n[f] + u - v, n[f] + u + v, n[f] - u + v };
                    int[] idx = { 0, 1, 2, 0, 2, 3 };
                    for (int i = 0; i < 6; i++)
                        box[f * 6 + i] = new VertexPositionNormalTexture((c[idx[i]] + Vector3.Up) * size * new Vector3(1, 0.5f, 1), n[f], Vector2.Zero);
                }
                byte[] d = description.Description;
                effect.DiffuseColor = new Color(d[1], d[2], d[3]).ToVector3() * 0.6f + new Vector3(0.3f);
                effect.LightingEnabled = true;
                effect.DirectionalLight0.Enabled = true;
            }
            effect.World = (bones != null && bones.Count > 0 ? bones[0] : Matrix.Identity) * World;
            effect.View = View;
            effect.Projection = Projection;
            effect.AmbientLightColor = AmbientLightColor;
            effect.DirectionalLight0.DiffuseColor = LightColor;
            effect.DirectionalLight0.Direction = LightDirection == Vector3.Zero ? Vector3.Down : Vector3.Normalize(LightDirection);

            device.BlendState = BlendState.Opaque;
            device.DepthStencilState = DepthStencilState.Default;
            device.RasterizerState = RasterizerState.CullNone;
            effect.CurrentTechnique.Passes[0].Apply();
            device.DrawUserPrimitives(PrimitiveType.TriangleList, box, 0, 12);
        }

        public void Dispose()
        {
            if (effect != null)
                effect.Dispose();
            IsDisposed = true;
        }
    }
}
