/*
 * Shows an error message word-wrapped inside a box, with a single OK item that replaces the menus
 * with XboxLiveMenu. Back runs the same action.
 */
using System;
using Microsoft.Xna.Framework;
using MovieClips;
using AvatarFighter;

namespace Menus
{
    public class NetErrorMenu : Menu
    {
        public string message;

        public NetErrorMenu(string message) : base(1)
        {
            string line = "";
            // A null message is treated as empty.
            foreach (string w in (message ?? "").Split(' '))
            {
                // A word goes on the current line unless the widened line would be over 640 px in
                // the small font. A single word longer than that still gets a line of its own.
                if (line != "" && Game1.pixelFontSml.MeasureString(line + " " + w).X > 640) { this.message += line + "\n"; line = w; }
                else line = line == "" ? w : line + " " + w;
            }
            this.message += line;
            font = Game1.pixelFontBig;
            addChild(new MenuItem(new Vector2(640, 560), "OK", () => { Game1.Menus.replaceChildren(new XboxLiveMenu()); }, this, FontAlignment.CenterWidth));
            back_Func = ((MenuItem)this[0]).execFunc;
        }

        public NetErrorMenu(Exception e) : this(e.Message) { }

        public override void Render(Vector2 offs)
        {
            MovieClip.SpriteBatch.Draw(Menu.UI_MainBG, Vector2.Zero, Color.White);
            MovieClip.DrawRoundedRectangle(new Rectangle(305, 385, 688, 260));
            MovieClip.MyDrawString(Game1.pixelFontSml, message, new Vector2(640, 420), FontAlignment.CenterWidth, Color.White);
            base.Render(offs);
        }
    }
}
