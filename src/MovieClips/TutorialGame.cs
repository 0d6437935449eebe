/*
 * Runs a practice fight on top of SingleGame. The constructor turns off the global round time
 * limit after saving it, and the Quit tutorial state restores it. A finished fight goes straight
 * back to DoFight, so practice never ends. ChangeTutorialState moves between the tutorial menu,
 * the move list and three in-fight states with optional help lines. The in-fight states clear the
 * menus, resume music and decide whether the opponent's AI moves. Update reopens the menu when
 * START or BACK is pressed mid-fight.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using AvatarFighter;
using MyFightEngine;
using MyInput;
using Menus;

namespace MovieClips
{
    public class TutorialGame : SingleGame
    {
        public enum TutorialState { Practice, Menu, BlockingInfo, SpecialMoves, MoveList, Quit }

        public TutorialState tutorialState;
        /// <summary>
        /// Holds FightEngine.ROUNDTIMELIMIT as it was before the tutorial began.
        /// </summary>
        bool origTimeLimit;
        string[] info;

        public TutorialGame(CharacterType p1, Texture2D custom)
            : base(p1, custom)
        {
            // The saved value must be read before the next line clears it, or the restore on quit
            // would write back false.
            origTimeLimit = FightEngine.ROUNDTIMELIMIT;
            FightEngine.ROUNDTIMELIMIT = false;
            ChangeState(GameState.DoFight);
            ChangeTutorialState(TutorialState.Menu);
        }

        public override void Quit()
        {
            // Quitting goes through the tutorial Quit state so the time limit is restored before
            // the base Quit state runs.
            ChangeTutorialState(TutorialState.Quit);
        }

        public override void ChangeState(GameState nextState)
        {
            //a finished practice fight starts over
            base.ChangeState(nextState == GameState.ChooseNext ? GameState.DoFight : nextState);
        }

        public void ChangeTutorialState(TutorialState s)
        {
            tutorialState = s;
            switch (s)
            {
                case TutorialState.Practice:
                    info = null;
                    break;
                case TutorialState.Menu:
                    Game1.Menus.replaceChildren(new TutorialMenu(this));
                    break;
                case TutorialState.BlockingInfo:
                    info = new string[] { "Hold BACK (away from opponent) to block,", "DOWNBACK to block low attacks." };
                    break;
                case TutorialState.SpecialMoves:
                    SpecialMove[] sp = Game1.Player.myAvatar.GetSpecials;
                    SpecialMove ult = SpecialMove.ultimates[(int)Game1.Player.myAvatar.ultimateType];
                    // Three help lines: the two special moves, then the ultimate, each as its name
                    // followed by its input string.
                    info = new string[] { sp[0].name + ": " + sp[0].InputString(true, 1), sp[1].name + ": " + sp[1].InputString(true, 1), ult.name + ": " + ult.InputString(true, 1) };
                    break;
                case TutorialState.MoveList:
                    Game1.Menus.replaceChildren(new MoveListMenu(this, 1));
                    break;
                case TutorialState.Quit:
                    FightEngine.ROUNDTIMELIMIT = origTimeLimit;
                    ChangeState(GameState.Quit);
                    break;
            }
            if (s == TutorialState.Practice || s == TutorialState.BlockingInfo || s == TutorialState.SpecialMoves)
            {
                //the opponent attacks in practice and while blocking is practised, and stands still for special moves
                engine.avatars[1].ai.disabled = s == TutorialState.SpecialMoves;
                Sound.ResumeMusic();
                Game1.Menus.Clear();
            }
        }

        public override void Update(GameTime gameTime)
        {
            // Only reacts while no menu is open, so button presses inside the tutorial menus do
            // not reopen it.
            if (gameState == GameState.DoFight && Game1.Menus.Count == 0 &&
                (Game1.Player.NewPress(Input.START) || Game1.Player.NewPress(Input.BACK)))
                ChangeTutorialState(TutorialState.Menu);
            base.Update(gameTime);
        }

        public override void Render(Vector2 offs)
        {
            base.Render(offs);
            if (gameState == GameState.DoFight && Game1.Menus.Count == 0 && info != null)
            {
                // The box grows 40 px per line on top of a 50 px base. For example, 3 lines give a
                // height of 170, with the START MENU hint drawn at y 260.
                DrawRoundedRectangle(new Rectangle(240, 120, 800, 50 + 40 * info.Length), .5f);
                for (int i = 0; i < info.Length; i++)
                    MyDrawString(Game1.pixelFontSml, info[i], new Vector2(640, 140 + 40 * i), FontAlignment.CenterWidth, i == 0 ? Color.White : Color.LightGray);
                MyDrawString(Game1.pixelFontSml, "START MENU", new Vector2(640, 140 + 40 * info.Length), FontAlignment.CenterWidth, Color.Gray);
            }
        }
    }
}
