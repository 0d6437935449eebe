/*
 * Shows a trial-mode "buy the full game" overlay for one player, which removes itself by clearing
 * Game1.buyMenu. Update drives a single timer that counts up while the overlay fades in and opens,
 * and counts down once the player backs out. Render reads that same timer to set the backdrop's
 * alpha and to decide when the choices appear. Choosing the first option calls BuyIt, which opens
 * the marketplace through the Guide or shows an error box. Choosing the second option starts a
 * one-second fade-out, after which the overlay is cleared.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using MyFightEngine;
using MyInput;
using MovieClips;
using AvatarFighter;

namespace Menus
{
    public class BuyMenu : MovieClip
    {
        /// <summary>
        /// Seconds since opening while showing; while quitting it is set to 1 and counts down
        /// toward removal.
        /// </summary>
        float timer;
        Texture2D tex;
        /// <summary>
        /// 0 is the purchase option and 1 is the back-out option; 0 is the default.
        /// </summary>
        int selected;
        int playerNum;
        bool quitting = false;
        public BuyMenu(int p)
        {
            playerNum = p;
            tex = Game1.Instance.Content.Load<Texture2D>("gfx/ui_buyMe");
            timer = 0;
        }

        public override void Update(GameTime gameTime)
        {
            // Once the game is no longer a trial, for example after a purchase, the overlay clears
            // itself at once.
            if (!Game1.isTrial)
            {
                Game1.buyMenu = null;
                return;
            }
            Player p;
            if (playerNum == 1)
            {
                p = Game1.Player;
            }
            else
            {
                p = Game1.Player2;
            }
            if (quitting)
            {
                timer -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                if (timer < 0f)
                {
                    Game1.buyMenu = null;
                }
            }
            else
            {
                timer += (float)gameTime.ElapsedGameTime.TotalSeconds;
            }
            // Input is accepted only after two seconds; a quitting overlay starts at 1 and only
            // falls, so it never takes input again.
            if (timer > 2f)
            {
                if (p.NewPress(Input.DOWN))
                {
                    selected = 1;
                }
                else if (p.NewPress(Input.UP))
                {
                    selected = 0;
                }
                if (p.NewPress(Input.A))
                {
                    switch (selected)
                    {
                        case 0:
                            BuyIt();
                            break;
                        case 1:
                            quitting = true;
                            // Starting the countdown at 1 makes Render fade the backdrop from
                            // alpha 0.5 down to 0 over one second before removal.
                            timer = 1;
                            break;
                        default:
                            break;
                    }
                }
            }
            base.Update(gameTime);
        }

        private bool BuyIt()
        {
            Player p;
            if (playerNum == 2)
            {
                p = Game1.Player2;
            }
            else {
                p = Game1.Player; 
            }
            SignedInGamer gamer = p.gamer;
            // Purchasing needs a signed-in profile with the AllowPurchaseContent privilege, so a
            // null gamer counts as not authorized.
            bool isSignedInUserAuthorized = gamer != null && gamer.Privileges.AllowPurchaseContent;

            try
            {
                // check that the guide is not already showing. Purchasing requires
                // a signed-in profile that is allowed to purchase content.
                if (!Guide.IsVisible)
                {
                    if (isSignedInUserAuthorized)
                    {
                        // Show the marketplace screen for full game purchase
                        Guide.ShowMarketplace(p.Input.playerIndex);
                    }
                    else
                    {
                        Guide.BeginShowMessageBox(
                            "Error",
                            "Controller " + p.Input.playerIndex +
                            " is not signed-in with a profile allowed to purchase content.",
                            new string[] { "OK" },
                            0,
                            MessageBoxIcon.Error,
                            null,
                            null);
                    }
                    // Returns true whenever the Guide was free, even if only the error box was
                    // shown; it returns false if the Guide was already open or a call threw.
                    return true;
                }
            }
            catch (Exception exc)
            {
                // Guide failures are logged rather than rethrown, so a failed purchase attempt
                // leaves the overlay open.
                Game1.Log(exc.Message);
            }
            return false;
        }

        public override void Render(Vector2 offs)
        {
            float m;
            if (timer <= 1f)
            {
                // Backdrop alpha is timer × 0.5, so at 0.4 s it is 0.2, and it stays at 0.5 after
                // the first second.
                m = MathHelper.Clamp(timer, 0f, 1f);
            }
            else
            {
                m = 1f;
            }
            SpriteBatch.Draw(Game1.pixel, new Rectangle(0, 0, 1280, 720), new Color(0, 0, 0, m * 0.5f));
            if (!quitting)
            {
                SpriteBatch.Draw(tex, Vector2.Zero, Color.White);
                //dlc button

                if (timer <= 2f)
                {
                    // Until input opens at two seconds, a solid black box hides the button area.
                    SpriteBatch.Draw(Game1.pixel, new Rectangle(400, 484, 500, 122), Color.Black);
                }
                else
                {
                    MyDrawString(Game1.pixelFontSml, '\u0088' + " SELECT", new Vector2(640, 620), FontAlignment.CenterWidth, Color.White);
                    if (selected == 0)
                    {
                        SpriteBatch.Draw(Game1.pixel, new Rectangle(400, 538, 500, 45), new Color(0, 0, 0, 0.5f));
                    }
                    else
                    {
                        SpriteBatch.Draw(Game1.pixel, new Rectangle(400, 494, 500, 45), new Color(0, 0, 0, 0.5f));
                    }
                }
            }
            base.Render(offs);
        }
    }
}
