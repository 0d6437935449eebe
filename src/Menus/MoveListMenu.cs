/*
 * Shows a move list: for each player present, a panel with the avatar's two special moves and its
 * ultimate, with input notation, plus fixed throw and mid-hit inputs, and a single Back item. One
 * constructor is for the tutorial and returns to its menu state. The other restores a previous
 * menu through Game1.Menus. Both constructors fill the same six-slot name/input arrays once, and
 * Render reads those arrays each frame.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MovieClips;
using AvatarFighter;
using MyFightEngine;

namespace Menus
{
    public class MoveListMenu : Menu
    {
        /// <summary>
        /// Slot pl * 3 + spec, where spec 0 and 1 are specials and 2 is the ultimate; slots of an
        /// absent player stay null and Render skips them.
        /// </summary>
        String[] names;
        String[] movestr;

        Menu prevMenu;
        /// <summary>
        /// Set only by the tutorial constructor.
        /// </summary>
        TutorialGame tgame;

        /// <summary>
        /// Both the Back item and the B button switch the tutorial back to its Menu state.
        /// </summary>
        public MoveListMenu(TutorialGame tg, int p)
            : base(p)
        {
            tgame = tg;

            int menuStartX = 640;
            int menuStartY = 500;
            int menuTextSpacing = 58;

            back_Func = () => { tgame.ChangeTutorialState(TutorialGame.TutorialState.Menu); };

            // No children exist yet, so Count is 0 and the item is placed at (640, 500).
            MenuItem mi = new MenuItem(
                new Vector2(menuStartX, Count * menuTextSpacing + menuStartY),
                "Back", () => { tgame.ChangeTutorialState(TutorialGame.TutorialState.Menu); },
                this, FontAlignment.CenterWidth);

            Avatar a;

            movestr = new String[6];
            names = new String[6];

            for (int pl = 0; pl < 2; pl++)
            {
                a = null;
                // The tutorial path reads avatars from the Game1 player objects.
                if (pl == 0 && Game1.Player != null)
                    a = Game1.Player.myAvatar;
                else if (pl == 1 && Game1.Player2 != null)
                    a = Game1.Player2.myAvatar;

                if (a != null)
                {
                    for (int spec = 0; spec < 3; spec++)
                    {
                        SpecialMove sp;
                        switch (spec)
                        {
                            case 0: sp = a.GetSpecials[0]; break;
                            case 1: sp = a.GetSpecials[1];break;
                            // The ultimate is looked up by using the avatar's ultimateType as an
                            // index into SpecialMove.ultimates.
                            case 2: sp = SpecialMove.ultimates[(int)a.ultimateType];break;
                            default: sp = a.GetSpecials[0]; break;
                        }

                        names[pl * 3 + spec] = sp.name;
                        // Names and input text are built once here; later changes to the avatar do
                        // not show until a new menu is built.
                        movestr[pl * 3 + spec] = sp.InputString(true, 1);
                    }
                }
            }
            this.addChild(mi);
        }

        /// <summary>
        /// Both the Back item and the B button put prevMenu back as the children of Game1.Menus.
        /// </summary>
        public MoveListMenu(MovieClip pMenu, int p, Menu pm)
            : base(p)
        {
            int menuStartX = 640;
            int menuStartY = 500;
            int menuTextSpacing = 58;

            prevMenu = pm;

            back_Func = () =>
            {
                Game1.Menus.replaceChildren(prevMenu);
            };

            MenuItem mi = new MenuItem(new Vector2(menuStartX, Count * menuTextSpacing + menuStartY),
                "Back", () => { Game1.Menus.replaceChildren(prevMenu); }, this, FontAlignment.CenterWidth);

            Avatar a;

            movestr = new String[6];
            names = new String[6];

            for (int pl = 0; pl < 2; pl++)
            {
                a = null;
                // This path reads the avatar from FightEngine's slot for that player, but only
                // when the matching Game1 player exists.
                if ((pl == 0 && Game1.Player != null) || (pl == 1 && Game1.Player2 != null))
                    a = FightEngine.Instance.avatars[pl];

                if (a != null)
                {
                    for (int spec = 0; spec < 3; spec++)
                    {
                        SpecialMove sp;
                        switch (spec)
                        {
                            case 0: sp = a.GetSpecials[0]; break;
                            case 1: sp = a.GetSpecials[1]; break;
                            case 2: sp = SpecialMove.ultimates[(int)a.ultimateType];break;
                            default: sp = a.GetSpecials[0]; break;
                        }

                        names[pl * 3 + spec] = sp.name;
                        movestr[pl * 3 + spec] = sp.InputString(true, 1);
                    }
                }
            }
            this.addChild(mi);
        }

        public override void Render(Vector2 offs)
        {
            // Dims the whole 1280x720 screen with 40% black before drawing panels.
            SpriteBatch.Draw(Game1.pixel, new Rectangle(0, 0, 1280, 720), new Color(0, 0, 0, 0.4f));
            for (int pl = 0; pl < 2; pl++)
            {
                // Panels depend on the FightEngine avatar's player, not on the arrays; a present
                // player with empty slots gets only the fixed rows.
                Player p = FightEngine.Instance.avatars[pl].player;
                if (p != null)
                {
                    // Left panel at x 160, right panel at x 670, each 450 by 420.
                    DrawRoundedRectangle(new Rectangle(pl == 0 ? 160 : 670, 140, 450, 420));


                    // Rows are 80 pixels apart, with the input text 35 pixels below and 50 right
                    // of its label; for example, y = 4 puts the label at 470 and the input at 505.
                    for (int y = 0; y < 5; y++)
                    {
                        int startX = pl == 0 ? 180 : 700;

                        if (y == 3)
                        {
                            MyDrawString(font, "Throw:", new Vector2(startX, 150 + 80 * y), FontAlignment.Left, Color.White);
                            MyDrawString(font, "LP + LK", new Vector2(startX + 50, 185 + 80 * y), FontAlignment.Left, Color.Yellow);
                        }
                        else if (y == 4)
                        {
                            MyDrawString(font, "Mid-Hit:", new Vector2(startX, 150 + 80 * y), FontAlignment.Left, Color.White);
                            MyDrawString(font, "HP + HK", new Vector2(startX + 50, 185 + 80 * y), FontAlignment.Left, Color.Yellow);
                        }
                        else
                        {
                            if (names[pl * 3 + y] != null)
                            {
                                MyDrawString(font, names[pl * 3 + y] + ":", new Vector2(startX, 150 + 80 * y), FontAlignment.Left, Color.White);
                                MyDrawString(font, movestr[pl * 3 + y], new Vector2(startX + 50, 185 + 80 * y), FontAlignment.Left, Color.Yellow);
                            }
                        }
                    }
                }

                // Sits under the owning player's panel (x 370 or 880); this line is inside the
                // player loop, so it and the note below draw on each pass.
                MyDrawString(Game1.pixelFontSml, "" + (char) (139) + " BACK", new Vector2(playerNum == 1 ? 370 : 880, 550), FontAlignment.CenterWidth, Color.White);
                MyDrawString(Game1.pixelFontSml, "*All moves listed while facing right", new Vector2(640, 580), FontAlignment.CenterWidth, Color.DarkGray);
            }

        }
    }
}
