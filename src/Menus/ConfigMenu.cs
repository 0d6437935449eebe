/*
 * Lets one player rebind four attack buttons and toggle auto-blocking from a panel placed on the
 * left or right according to playerNum. Choosing a binding item only records which attack is
 * waiting in reassign. While one is waiting, Update skips normal menu handling, stores the next
 * accepted button code in the matching Player field, and clears reassign. Render shows each
 * current binding beside its item and changes the footer prompt while waiting. Back puts the menu
 * passed to the constructor back into Game1.Menus.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;

using AvatarFighter;
using MyFightEngine;
using MyInput;

using MovieClips;

namespace Menus
{
    public class ConfigMenu : Menu
    {
        enum Button
        {
            None,
            LP,
            HP,
            LK,
            HK
        };

        /// <summary>
        /// Kept as fields so Render can draw each current value at its item's position.
        /// </summary>
        MenuItem m_lp, m_lk, m_hp, m_hk;
        MenuItem m_auto;

        /// <summary>
        /// None means normal navigation; any other value makes Update wait for a button for that
        /// attack. It starts as None because None is the enum's first member.
        /// </summary>
        Button reassign;

        /// <summary>
        /// Menu that back_Func restores.
        /// </summary>
        MovieClip prevMenu;

        public ConfigMenu(MovieClip pMenu, int p) : base(p)
        {
            menuWrapping = false;
            prevMenu = pMenu;
            // Panel column: 200 for player 1, 720 for any other player number; Render repeats this
            // choice.
            int menu_x = playerNum == 1 ? 200 : 720;
            int menu_y = 190;
            int menu_spacing = 58;

            // Each item's y is Count * 58 + 190, read before addChild, so with Count 0 the first
            // item sits at y 190.
            m_lp = new MenuItem(new Vector2(menu_x, Count * menu_spacing + menu_y), "LIGHT PUNCH:", delegate()
            {
                 reassign = Button.LP;                 
             }, this, FontAlignment.Left);
            addChild(m_lp);

            m_hp = new MenuItem(new Vector2(menu_x, Count * menu_spacing + menu_y), "HEAVY PUNCH:", delegate()
            {
                reassign = Button.HP;                 
            }, this, FontAlignment.Left);
            addChild(m_hp);

            m_lk = new MenuItem(new Vector2(menu_x, Count * menu_spacing + menu_y), "LIGHT KICK:", delegate()
            {
                reassign = Button.LK;                 
            }, this, FontAlignment.Left);
            addChild(m_lk);

            m_hk = new MenuItem(new Vector2(menu_x, Count * menu_spacing + menu_y), "HEAVY KICK:", delegate()
            {
                reassign = Button.HK;                 
            }, this, FontAlignment.Left);
            addChild(m_hk);


            m_auto = new MenuItem(new Vector2(menu_x, Count * menu_spacing + menu_y), "AUTO BLOCKING:", delegate()
            {
                // Flips the auto-block setting in place; Render reads it to draw ON or OFF.
                Player.autoBlock = !Player.autoBlock;
            }, this, FontAlignment.Left);
            addChild(m_auto);


            back_Func = delegate()
            {
                Game1.Menus.replaceChildren(prevMenu);
            };
           
        }

        public override void Update(GameTime gameTime)
        {
            // base.Update is skipped while waiting, so that button press is not also used to move
            // or select in the menu.
            if (reassign != Button.None)
            {
                int b = Player.Input.AnyButton;

                // A zero code or a press that Player.NewPress rejects is ignored, and the menu
                // keeps waiting on later frames.
                if (b != 0 && Player.NewPress(b))
                {
                    switch (reassign)
                    {
                        case Button.LP:
                            Player.LP = b;
                            break;
                        case Button.HP:
                            Player.HP = b;
                            break;
                        case Button.LK:
                            Player.LK = b;
                            break;
                        case Button.HK:
                            Player.HK = b;
                            break;
                    }

                    // Waiting ends only after a button has been stored.
                    reassign = Button.None;
                }
            }
            else
                base.Update(gameTime);
        }

        /// <summary>
        /// Turns a stored button code into its label, for example 6 gives "X". Codes 4 to 11 have
        /// labels, and any other code gives an empty label.
        /// </summary>
        string Int2Button(int b)
        {
            switch (b)
            {
                case 4:
                    return "A";
                case 5:
                    return "B";
                case 6:
                    return "X";
                case 7:
                    return "Y";
                case 8:
                    return "LT";
                case 9:
                    return "RT";
                case 10:
                    return "LB";
                case 11:
                    return "RB";
            }
            return "";
        }

        public override void Render(Vector2 offs)
        {
            int menu_x = playerNum == 1 ? 200 : 720;

            // The first overlay dims the whole screen, then the panel is drawn. The second overlay
            // is drawn after the panel, so it darkens the panel as well.
            SpriteBatch.Draw(Game1.pixel, new Rectangle(0, 0, 1280, 720), new Color(0, 0, 0, .4f));
            DrawRoundedRectangle(new Rectangle(playerNum == 1 ? 160 : 670, 160, 450, 420));
            SpriteBatch.Draw(Game1.pixel, new Rectangle(0, 0, 1280, 720), new Color(0, 0, 0, .25f));

            // Footer text depends on whether a button is being waited for.
            if (reassign == Button.None)
                MyDrawString(Game1.pixelFontSml, "\u0088 CHANGE " + "\u008B BACK", new Vector2(menu_x + 190, 500), FontAlignment.Center, Color.White);
            else
                MyDrawString(Game1.pixelFontSml, "PRESS BUTTON TO ASSIGN", new Vector2(menu_x + 190, 500), FontAlignment.Center, Color.White);

            // Binding labels sit 280 px right of their items, while ON or OFF sits 300 px right.
            MyDrawString(font, Int2Button(Player.LP), m_lp.Position + new Vector2(280, 0), FontAlignment.Left, Color.White);
            MyDrawString(font, Int2Button(Player.HP), m_hp.Position + new Vector2(280, 0), FontAlignment.Left, Color.White);
            MyDrawString(font, Int2Button(Player.LK), m_lk.Position + new Vector2(280, 0), FontAlignment.Left, Color.White);
            MyDrawString(font, Int2Button(Player.HK), m_hk.Position + new Vector2(280, 0), FontAlignment.Left, Color.White);
            MyDrawString(font, Player.autoBlock ? "ON" : "OFF", m_auto.Position + new Vector2(300, 0), FontAlignment.Left, Color.White);

            // Shown only while the auto-blocking item is selected.
            if (SelectedItem == m_auto)
                MyDrawString(font, "*DISABLED ONLINE", new Vector2(menu_x + 200, 540), FontAlignment.Center, Color.Gray);

            // Base rendering comes last, so the items are drawn over both overlays.
            base.Render(offs);
        }
    }
}
