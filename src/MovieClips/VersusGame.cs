/*
 * A two-player versus mode built on SingleGame. Player one's fighter comes from the base
 * constructor, and player two's fighter is built here. While a fight runs, Update drives the fight
 * engine itself and returns to character selection when the fight ends; other states are handled
 * by the base class. ChangeState first tears down the fight engine when leaving DoFight, then sets
 * up music, a new engine or menus for the next state before storing it. Render draws the versus
 * title card and leaves every other state to the base class.
 */
using Microsoft.Xna.Framework;
using AvatarFighter;
using MyInput;
using MyFightEngine;
using Microsoft.Xna.Framework.Audio;
using Menus;

namespace MovieClips
{
    public class VersusGame : SingleGame
    {
        public VersusGame(MyFightEngine.CharacterType p1, MyFightEngine.CharacterType p2)
            : base(p1, null)
        {

            // The base constructor receives null for the second fighter, so player two's fighter
            // is created here with its display name.
            p2Fighter = new Character { type = p2, name = FightEngine.CharacterName(p2, Game1.Player2) };

        }
    

        public override void Update(GameTime gameTime)
        {
            switch (gameState)
            {
                case GameState.DoFight:
                    engine.Update(gameTime);
                    // A finished fight goes to ChooseNext, and ChangeState disposes the engine on
                    // the way out of DoFight.
                    if (engine.gameState == FightState.FightOver)
                    {
                        ChangeState(GameState.ChooseNext);

                    }
                    break;

                default:
                    base.Update(gameTime);
                    break;
            }
        }

        public override void ChangeState(GameState nextState)
        {
            // Resetting the timer makes the title card and fade timings count from the moment the
            // new state begins.
            timer = 0f;

            switch (gameState)
            {
                case GameState.DoFight:
                    fighting = false;
                    if (engine != null && nextState != GameState.DoFight)
                    {
                        engine.DisposeAll();
                        engine = null;
                    }
                    break;
            }

            switch (nextState)
            {
                case GameState.VersusScreen:
                    // Advances the music choice by one and wraps it, so 3 becomes 0 and the index
                    // stays within 0 to 3.
                    FightEngine.musicIdx = (FightEngine.musicIdx + 1) % 4;
                    break;
                case GameState.DoFight:
                    fighting = true;
                    Sound.StopMusic(AudioStopOptions.AsAuthored);
                    engine = new FightEngine(2, p1Fighter, p2Fighter, this);
                    break;
                case GameState.ChooseNext:
                    Sound.StopMusic(AudioStopOptions.AsAuthored);
                    Sound.PlayMusic(Sounds.CharSelectMusic);
                    // Clears the flag before building the two selection menus, one for each
                    // player.
                    VSCharacterMenu.secondVSMenu = false;
                    Game1.Menus.replaceChildren(new VSCharacterMenu(1));
                    Game1.Menus.addChild(new VSCharacterMenu(2));
                    Game1.Scene.Clear();
                    break;
                case GameState.Quit:
                    Game1.Scene.Clear();
                    Game1.Menus.addChild(new MainMenu());
                    gameState = GameState.Quit;
                    break;
            }
            gameState = nextState;

        }
        public override void Render(Vector2 offs)
        {
            switch (gameState)
            {

                case GameState.VersusScreen:
                    // The black overlay fades in from 2 to 2.5 seconds. For example, at timer 2.25
                    // the clamp gives 0.25, which is doubled to an alpha of 0.5, and it reaches
                    // full opacity at 2.5.
                    float myColor = MathHelper.Clamp((timer - 2f), 0, .5f);
                    // The matchup text is shown only after half a second.
                    if (timer > .5f)
                    {
                        MovieClip.MyDrawString(Game1.pixelFontSml,
                            p1Fighter.name + " VS " + p2Fighter.name,
                            new Vector2(640, 420),
                            FontAlignment.CenterWidth,
                            Color.White);
                    }

                    SpriteBatch.Draw(Game1.pixel, new Rectangle(0, 0, 1280, 720), new Color(0f, 0f, 0f, myColor * 2));
                    break;
                default:

                    base.Render(offs);

                    break;
            }

        }
    }
}
