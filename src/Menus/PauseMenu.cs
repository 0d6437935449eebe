/*
 * Pauses the music when created and offers five choices: move list, resume, control config, hints
 * and quit. The move list and control config screens replace this menu in Game1.Menus and receive
 * this instance, so they can return to it. The hints choice sets showHints, which makes Render
 * draw a text page, and back then leaves only that page. Otherwise back resumes the music and
 * clears the menus. The left bumper toggles hide, which stops all drawing until another button is
 * pressed.
 */
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;

using AvatarFighter;
using MyFightEngine;
using MyInput;

using MovieClips;

namespace Menus
{
    public class PauseMenu : Menu
    {
        /// <summary>
        /// True while the hints page replaces the item list; back_Func clears it.
        /// </summary>
        bool showHints = false;

        /// <summary>
        /// While true, Render draws nothing. Update sets and clears it.
        /// </summary>
        bool hide = false;

        public PauseMenu(int plyr) : base(plyr)
        {
            int menu_x = 640;
            int menu_y = 260;
            int menu_spacing = 48;

            // Runs for each new PauseMenu. Resume and back resume the music, and quit stops it.
            Sound.PauseMusic();

            MenuItem mi = new MenuItem(new Vector2(menu_x, Count * menu_spacing + menu_y), "MOVE LIST", delegate()
            {
                Game1.Menus.replaceChildren(new MoveListMenu(this, playerNum, this));
            }, this, FontAlignment.CenterWidth);
            addChild(mi);

            mi = new MenuItem(new Vector2(menu_x, Count * menu_spacing + menu_y), "RESUME FIGHTING", delegate()
            {
                Sound.ResumeMusic();
                Game1.Menus.Clear();
            }, this, FontAlignment.CenterWidth);
            addChild(mi);

            mi = new MenuItem(new Vector2(menu_x, Count * menu_spacing + menu_y), "CONTROL CONFIG", delegate()
            {
                // ConfigMenu keeps this instance as its previous menu, so its back returns to this
                // same pause menu with its state intact.
                Game1.Menus.replaceChildren(new ConfigMenu(this, playerNum));
            }, this, FontAlignment.CenterWidth);
            addChild(mi);

            mi = new MenuItem(new Vector2(menu_x, Count * menu_spacing + menu_y), "HINTS", delegate()
            {
                // Set together with showHints and cleared together with it in back_Func.
                selectionMade = true;
                showHints = true;
            }, this, FontAlignment.CenterWidth);
            addChild(mi);

            mi = new MenuItem(new Vector2(menu_x, Count * menu_spacing + menu_y), "QUIT TO MENU", delegate()
            {
                // Stops the music at once instead of resuming it, and clears the menus before
                // changing the fight state.
                Sound.StopMusic(Microsoft.Xna.Framework.Audio.AudioStopOptions.Immediate);
                Game1.Menus.Clear();
                FightEngine.Instance.ChangeState(FightState.Quit);
            }, this, FontAlignment.CenterWidth);
            addChild(mi);

            back_Func = delegate()
            {
                // Back has two levels: from the hints page it returns to the item list, and from
                // the list it resumes the fight.
                if (showHints)
                {
                    selectionMade = false;
                    showHints = false;
                }
                else
                {
                    Sound.ResumeMusic();
                    Game1.Menus.Clear();
                }
            };
        }


        public override void Update(GameTime gameTime)
        {
            // The left bumper is left out here so the toggle below handles it. If hide is true and
            // the left bumper is newly pressed, this test leaves hide true and the toggle then
            // sets it to false. Without the exclusion, hide would become false and then be toggled
            // back to true.
            if (hide && Player.Input.AnyButton != 0 &&
                Player.Input.AnyButton != MyInput.Input.LBUMPER)
                hide = false;

            if (Player.NewPress(Input.LBUMPER))
                hide = !hide;

            // Runs even while hidden, so the press that unhides the menu is also passed to normal
            // menu handling in the same frame.
            base.Update(gameTime);            
        }

        public override void Render(Vector2 offs)
        {
            // Hidden means nothing is drawn, not even the dimming overlay.
            if (hide)
                return;

            if (showHints)
            {
                // Hint lines come in pairs 40 px apart, with 50 px between pairs, starting at y
                // 140.
                DrawRoundedRectangle(new Rectangle(240, 120, 800, 530));

                MyDrawString(Game1.pixelFontSml, "Hold BACK (away from opponent) to block", new Vector2(640, 140), FontAlignment.CenterWidth, Color.DarkGray);
                MyDrawString(Game1.pixelFontSml, "or DOWNBACK to block low attacks.", new Vector2(640, 140 + 40), FontAlignment.CenterWidth, Color.DarkGray);

                MyDrawString(Game1.pixelFontSml, "Any light attack can combo into", new Vector2(640, 140 + 90), FontAlignment.CenterWidth, Color.LightGray);
                MyDrawString(Game1.pixelFontSml, "any heavy attack.", new Vector2(640, 140 + 130), FontAlignment.CenterWidth, Color.LightGray);

                MyDrawString(Game1.pixelFontSml, "Certain light/heavy attacks can ", new Vector2(640, 140 + 180), FontAlignment.CenterWidth, Color.DarkGray);
                MyDrawString(Game1.pixelFontSml, "combo into special moves.", new Vector2(640, 140 + 220), FontAlignment.CenterWidth, Color.DarkGray);

                MyDrawString(Game1.pixelFontSml, "Fighters can perform a dash by double", new Vector2(640, 140 + 270), FontAlignment.CenterWidth, Color.LightGray);
                MyDrawString(Game1.pixelFontSml, "tapping back/forward.", new Vector2(640, 140 + 310), FontAlignment.CenterWidth, Color.LightGray);

                MyDrawString(Game1.pixelFontSml, "Escape throws by pressing LP+LK", new Vector2(640, 140 + 360), FontAlignment.CenterWidth, Color.DarkGray);
                MyDrawString(Game1.pixelFontSml, "when a throw lands.", new Vector2(640, 140 + 400), FontAlignment.CenterWidth, Color.DarkGray);

                MyDrawString(Game1.pixelFontSml, "\u008B BACK", new Vector2(640, 600), FontAlignment.CenterWidth, Color.White);
            }
            else
            {
                // The dimming overlay and panel are drawn first, then the footer, and finally the
                // items from the base class.
                SpriteBatch.Draw(Game1.pixel, new Rectangle(0, 0, 1280, 720), new Color(0, 0, 0, .4f));

                DrawRoundedRectangle(new Rectangle(340, 240, 600, 310));

                MyDrawString(Game1.pixelFontSml, "\u0088 SELECT " + "\u008B BACK", new Vector2(640, 500), FontAlignment.CenterWidth, Color.White);
                base.Render(offs);
            }
        }
    }
}
