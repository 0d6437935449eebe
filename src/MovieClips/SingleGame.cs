/*
 * Runs an arcade ladder: the player's fighter meets a shuffled list of opponents one at a time.
 * CharacterType.Abe is appended last unless the player picked it. ChangeState drives a state
 * machine through the versus screen, the fight in a FightEngine, a result step, the ending and the
 * return to the main menu. Whenever the fight state is left, ChangeState also tears down the
 * engine and records whether the player won. Update and Render dispatch on the current state. The
 * static difficulty rises with each round, capped at AIBrain.MAX_DIFFICULTY.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using AvatarFighter;
using MyFightEngine;
using Menus;

namespace MovieClips
{
    public class SingleGame : GameInstance
    {
        public enum GameState { VersusScreen, DoFight, ChooseNext, Ending, Quit }

        /// <summary>
        /// Base AI level of the current arcade fight (0..AIBrain.MAX_DIFFICULTY), read by AIBrain.
        /// </summary>
        public static int difficulty;

        protected FightEngine engine;
        protected Character p1Fighter, p2Fighter;
        /// <summary>
        /// Seconds spent in the current state; ChangeState resets it.
        /// </summary>
        protected float timer;
        protected GameState gameState;
        protected Texture2D custom;

        public List<CharacterType> opponents = new List<CharacterType>();
        /// <summary>
        /// Index into opponents of the current or next fight.
        /// </summary>
        public int round;
        /// <summary>
        /// Whether the last fight ended with engine.playerWon == 1; recorded when leaving DoFight.
        /// </summary>
        bool won;
        Texture2D portraits;

        public SingleGame(CharacterType p1, Texture2D cust)
        {
            custom = cust;
            p1Fighter = new Character { type = p1, name = FightEngine.CharacterName(p1, Game1.Player) };

            //the other fighters in random order, RYAN (the champion) last
            for (CharacterType c = CharacterType.Jeffy; c < CharacterType.Custom; c++)
            {
                if (c != p1)
                    opponents.Insert(MyRandom.Next(opponents.Count + 1), c);
            }
            if (p1 != CharacterType.Abe)
                opponents.Add(CharacterType.Abe);

            portraits = Game1.Instance.Content.Load<Texture2D>("gfx/ui_charSelect");
            // Starts at round 0's versus screen, which also picks the opponent and sets
            // difficulty.
            ChangeState(GameState.VersusScreen);
        }

        public override void Quit()
        {
            ChangeState(GameState.Quit);
        }

        public virtual void ChangeState(GameState nextState)
        {
            // Order matters here: the engine's result is read and the engine disposed while
            // gameState still says DoFight, before nextState replaces it.
            timer = 0f;
            if (gameState == GameState.DoFight && engine != null)
            {
                fighting = false;
                won = engine.playerWon == 1;
                engine.DisposeAll();
                engine = null;
            }
            gameState = nextState;

            switch (nextState)
            {
                case GameState.VersusScreen:
                    // Cycles through four music indices, one step per stage.
                    FightEngine.musicIdx = (FightEngine.musicIdx + 1) % 4;
                    p2Fighter = new Character { type = opponents[round], name = FightEngine.CharacterName(opponents[round]) };
                    // Difficulty equals the round until the cap, e.g. round 0 gives 0, and later
                    // rounds stay at MAX_DIFFICULTY.
                    difficulty = System.Math.Min(round, AIBrain.MAX_DIFFICULTY);
                    break;
                case GameState.DoFight:
                    fighting = true;
                    Sound.StopMusic(AudioStopOptions.AsAuthored);
                    engine = new FightEngine(1, p1Fighter, p2Fighter, this);
                    break;
                case GameState.ChooseNext:
                    //a win goes on up the ladder, a loss ends the run
                    if (won)
                    {
                        // After a win, ChangeState recurses straight into the next versus screen,
                        // or into the ending after the last opponent. After a loss the state stays
                        // ChooseNext, where Update shows GAME OVER and then quits.
                        round++;
                        ChangeState(round < opponents.Count ? GameState.VersusScreen : GameState.Ending);
                    }
                    break;
                case GameState.Ending:
                    Sound.StopMusic(AudioStopOptions.AsAuthored);
                    Sound.PlayMusic(Sounds.EndingMusic);
                    addChild(new Ending(p1Fighter, custom));
                    break;
                case GameState.Quit:
                    Sound.StopMusic(AudioStopOptions.AsAuthored);
                    // Clears this clip's children (the ending), then the scene, and hands the
                    // menus a new MainMenu.
                    Clear();
                    Game1.Scene.Clear();
                    Game1.Menus.replaceChildren(new MainMenu());
                    break;
            }
        }

        public override void Update(GameTime gameTime)
        {
            float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;
            switch (gameState)
            {
                case GameState.VersusScreen:
                    // Holding any button makes the versus screen run five times faster, i.e. 0.6 s
                    // instead of 3 s.
                    timer += Game1.Player.Input.AnyButton > 0 ? dt * 5f : dt;
                    if (timer > 3f)
                        ChangeState(GameState.DoFight);
                    break;
                case GameState.DoFight:
                    engine.Update(gameTime);
                    // engine is checked again because a ChangeState reached during engine.Update
                    // sets it to null.
                    if (engine != null && engine.gameState == FightState.FightOver)
                        ChangeState(GameState.ChooseNext);
                    break;
                case GameState.ChooseNext:
                    timer += dt;
                    // Reached only after a loss. It quits after 4 s, or after 1 s on a new A
                    // press.
                    if (timer > 4f || (timer > 1f && Game1.Player.NewPress(MyInput.Input.A)))
                        ChangeState(GameState.Quit);
                    break;
                case GameState.Ending:
                    base.Update(gameTime);
                    // The Ending is the only child at this point; it was added on entering this
                    // state.
                    if (((Ending)this[0]).finished)
                        ChangeState(GameState.Quit);
                    break;
            }
        }

        public override void Render(Vector2 offs)
        {
            switch (gameState)
            {
                case GameState.VersusScreen:
                    for (int i = 0; i < 2; i++)
                    {
                        Character c = i == 0 ? p1Fighter : p2Fighter;
                        Rectangle dest = new Rectangle(i == 0 ? 330 : 810, 220, 140, 140);
                        // The panel extends 10 px beyond the 140 px portrait (160 x 165).
                        DrawRoundedRectangle(new Rectangle(dest.X - 10, dest.Y - 10, 160, 165));
                        if (c.type == CharacterType.Custom && custom != null)
                            SpriteBatch.Draw(custom, dest, Color.White);
                        else
                            SpriteBatch.Draw(portraits, dest, new Rectangle(340 + ((int)c.type % 4) * 153 + ((int)c.type >= 8 ? 153 : 0), 124 + ((int)c.type / 4) * 176, 140, 140), Color.White);
                    }
                    MyDrawString(Game1.pixelFontSml, p1Fighter.name + " VS " + p2Fighter.name, new Vector2(640, 420), FontAlignment.CenterWidth, Color.White);
                    MyDrawString(Game1.pixelFontSml, "STAGE " + (round + 1) + " / " + opponents.Count, new Vector2(640, 480), FontAlignment.CenterWidth, Color.Gray);
                    // Fades to black over the last second: alpha is clamp(timer - 2, 0, 0.5) * 2,
                    // so timer 2.25 gives 0.5 and timer 2.5 or more gives 1.
                    SpriteBatch.Draw(Game1.pixel, new Rectangle(0, 0, 1280, 720), new Color(0f, 0f, 0f, MathHelper.Clamp(timer - 2f, 0, .5f) * 2));
                    break;
                case GameState.DoFight:
                    engine.Render(offs);
                    break;
                case GameState.ChooseNext:
                    MyDrawString(Game1.pixelFontBig, "GAME OVER", new Vector2(640, 330), FontAlignment.Center, Color.White);
                    break;
                case GameState.Ending:
                    base.Render(offs);
                    break;
            }
        }
    }
}
