/*
 * Builds the practice-mode pause menu: the constructor pauses music and adds five stacked items
 * whose actions change the owning TutorialGame's state. Render draws a translucent panel, a title
 * and a hint beneath the items.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MovieClips;
using AvatarFighter;
using MyFightEngine;
namespace Menus
{
    public class TutorialMenu : Menu
    {
        TutorialGame parent;


        public TutorialMenu(TutorialGame tg)
        {
            parent = tg;

            int menuStartX = 640;
            int menuStartY = 290;
            int menuTextSpacing = 48;

            Sound.PauseMusic();


            MenuItem mi;

            // Y is computed from Count just before each addChild, so items stack 48 pixels apart
            // only if Count grows with children; starting from 0 this gives 290, 338, 386, 434 and
            // 482.
            mi = new MenuItem(new Vector2(menuStartX, Count * menuTextSpacing + menuStartY),
                "BLOCKING", () => { parent.ChangeTutorialState(TutorialGame.TutorialState.BlockingInfo); }, this, FontAlignment.CenterWidth);
            this.addChild(mi);

            mi = new MenuItem(new Vector2(menuStartX, Count * menuTextSpacing + menuStartY),
                 "SPECIAL MOVES", () => { parent.ChangeTutorialState(TutorialGame.TutorialState.SpecialMoves); }, this, FontAlignment.CenterWidth);
            this.addChild(mi);

            mi = new MenuItem(new Vector2(menuStartX, Count * menuTextSpacing + menuStartY),
                 "MOVE LIST", () => { parent.ChangeTutorialState(TutorialGame.TutorialState.MoveList); }, this, FontAlignment.CenterWidth);
            this.addChild(mi);
            



            // Sets the Quit state first, then replaces Game1.Menus' children with a CharacterMenu,
            // which drops this menu.
            mi = new MenuItem(new Vector2(menuStartX, Count * menuTextSpacing + menuStartY),
              "CHARACTER SELECT", () => { parent.ChangeTutorialState(TutorialGame.TutorialState.Quit); Game1.Menus.replaceChildren(new CharacterMenu(true)); }, this, FontAlignment.CenterWidth);

            this.addChild(mi);

            mi = new MenuItem(new Vector2(menuStartX, Count * menuTextSpacing + menuStartY),
                "QUIT TO MENU", () => { parent.ChangeTutorialState(TutorialGame.TutorialState.Quit); }, this, FontAlignment.CenterWidth);

            this.addChild(mi);
            // An empty action, so back input runs nothing here.
            back_Func = () => { };

        }

        public override void Render(Vector2 offs)
        {
            // The panel spans x 400 to 880 and is centered on 640 like the items; it is drawn
            // first so the text overlays it.
            DrawRoundedRectangle(new Rectangle(400, 200, 480, 390), 0.85f);


            MyDrawString(Game1.pixelFontBig, "PRACTICE", new Vector2(640, 245), FontAlignment.Center, Color.White);
            MyDrawString(Game1.pixelFontSml, "" + (char)136 + " SELECT", new Vector2(640, 555), FontAlignment.Center, Color.White);



            // Base render runs last, so the items draw over the panel.
            base.Render(offs);
        }

    }
}
