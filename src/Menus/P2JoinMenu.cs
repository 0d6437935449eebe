/*
 * Waits for a second player to join by polling every controller except player one's on each
 * update. When one of those pads presses A or Start, or MyInput reports its start key, it builds
 * Player2 from that pad's signed-in gamer or from its index alone. It then swaps itself for the
 * player-two character select menu.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;

namespace Menus
{
    public class P2JoinMenu : Menu
    {
        private Texture2D bg;
        public P2JoinMenu()
        {
            bg = AvatarFighter.Game1.Instance.Content.Load<Texture2D>("gfx/ui_startMenu");
            font = AvatarFighter.Game1.pixelFontSml;

            x = 960f;
            y = 400f;

            text1 = "";

            Add(new MenuItem(new Vector2(980 + 50f, 400f + 110f), "Press START", null, this, MovieClips.FontAlignment.Center));
        }

        public override void Update(GameTime gameTime)
        {
            // Checks all four controller slots; player one's pad is skipped so it cannot also join
            // as player two.
            for (int i = 0; i < 4; i++)//for i in menu button press
            {
                if (i != (int)AvatarFighter.Game1.Player.Input.playerIndex)
                {
                    GamePadState state = GamePad.GetState((PlayerIndex)i);

                    if (state.Buttons.A == ButtonState.Pressed ||
                        GamePad.GetState((PlayerIndex)i).Buttons.Start == ButtonState.Pressed || MyInput.Input.StartKeyDown((PlayerIndex)i))
                    {
                        
                        // While the system guide overlay is open, the method returns before
                        // base.Update, so the press does not start a join.
                        if (Guide.IsVisible)
                        {
                            return;
                        }

                        if (i != (int)AvatarFighter.Game1.Player.Input.playerIndex)
                        {

                            // Uses the signed-in gamer profile when the pad has one; otherwise the
                            // player is tied only to the pad index.
                            if (Gamer.SignedInGamers[(PlayerIndex)i] != null)
                            {
                                AvatarFighter.Game1.Player2 = new AvatarFighter.Player(Gamer.SignedInGamers[(PlayerIndex)i]);
                            }
                            else
                            {
                                AvatarFighter.Game1.Player2 = new AvatarFighter.Player((PlayerIndex)i);
                            }

                            // The chained assignment marks both the new player and this menu as
                            // number 2.
                            AvatarFighter.Game1.Player2.playerNum = this.playerNum = 2;

                            AvatarFighter.Game1.Menus.removeChild(this);
                            AvatarFighter.Game1.Menus.addChild(new VSCharacterMenu(2));
                        }
                    }
                }
            }

            base.Update(gameTime);
        }

        public override void Render(Vector2 offs)
        {
            base.Render(offs);
        }
    }
}
