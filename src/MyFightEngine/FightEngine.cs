/*
 * Simulates and draws a two-fighter, round-based fight. The main constructor builds both avatars
 * and starts round 1. Update runs the state machine StartRound, Fighting, EndRound, then either
 * StartRound again or FightOver. Each tick it also moves the avatars, resolves hits, fireballs,
 * spacing, camera and particles in that order. The copy constructor and CopyFrom snapshot and
 * restore the simulation state for rollback. Statics such as Instance, ROUNDTIMELIMIT, NUM_ROUNDS
 * and netPlayers are shared by every engine.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using AvatarFighter;
using MovieClips;

namespace MyFightEngine
{
    public class FightEngine
    {
        public static FightEngine Instance;
        /// <summary>
        /// NetworkComponent_Lobby sets renderFrame so that only the last frame of a catch-up batch
        /// is drawn.
        /// </summary>
        public static bool renderFrame = true, ROUNDTIMELIMIT = true;
        /// <summary>
        /// NUM_ROUNDS is the number of round wins needed. A fight lasts at most 2*NUM_ROUNDS-1
        /// rounds, so 3 when it is 2.
        /// </summary>
        public static int musicIdx, NUM_ROUNDS = 2;
        public const float AVA_MIN_X = -900, AVA_MAX_X = 900, ROUND_TIME = 99;
        /// <summary>
        /// When set, these players fill both sides, and pausing and CPU control are turned off.
        /// </summary>
        public static Player[] netPlayers;
        public static Vector3 lightDir = Vector3.Normalize(new Vector3(-1, -1, -1));
        /// <summary>
        /// Indexed by Fireball.kind.
        /// </summary>
        static readonly string[] fireballTex = { "gfx/fireball_atlas", "gfx/iceball_atlas", "gfx/ninjaStar", "gfx/alienBall", "gfx/meteor_atlas" };

        public Vector2 camPos;
        public Matrix view, projection;
        public Avatar[] avatars = new Avatar[2];
        public List<Fireball> fireballs = new List<Fireball>();
        /// <summary>
        /// playerWon and roundWinner use 0 for a draw and 1 or 2 for the winning player.
        /// </summary>
        public int playerWon, round, humans, nextFireballId, roundWinner;
        public int[] wins = new int[2];
        public float stateTimer, roundTime;
        public FightState gameState;
        public GameInstance owner;
        /// <summary>
        /// Each particle packs its position in X and Y, its type in Z and its remaining life in
        /// seconds in W.
        /// </summary>
        List<Vector4> particles = new List<Vector4>();

        /// <summary>
        /// Also true during StartRound, EndRound, FightOver and Quit.
        /// </summary>
        public bool RoundOver { get { return gameState != FightState.Fighting; } }

        public FightEngine()
        {
        }

        // a copy of the whole fight, for rollback; it shares the players and the 3D avatars
        public FightEngine(FightEngine src)
        {
            humans = src.humans;
            owner = src.owner;
            for (int i = 0; i < 2; i++)
                avatars[i] = src.avatars[i].Clone();
            // Link must run on the cloned avatars so that their engine and enemy point into this
            // copy, not the source.
            Link();
            CopyFrom(src);
        }

        public FightEngine(int humans, Character p1, Character p2, GameInstance owner)
        {
            // Only this constructor registers the engine as Instance; copies do not.
            Instance = this;
            this.humans = humans;
            this.owner = owner;
            // Reseeding first means a Random character pick comes from the same sequence every
            // fight.
            MyRandom.Seed(1);
            Player pl1 = netPlayers != null ? netPlayers[0] : Game1.Player, pl2 = netPlayers != null ? netPlayers[1] : Game1.Player2;
            // With no second player, a blank player numbered 2 is used.
            if (pl2 == null)
                pl2 = new Player { playerNum = 2 };
            Avatar.recycleXboxAvatar = null;
            avatars[0] = CreateAvatar(pl1, p1.type, new Vector2(-250, 0));
            avatars[1] = CreateAvatar(pl2, p2.type, new Vector2(250, 0));
            for (int i = 0; i < 2; i++)
            {
                avatars[i].player.myAvatar = avatars[i];
                // Offline, avatars with index at least humans are CPU-controlled. For example,
                // humans = 1 makes avatar 1 the CPU.
                avatars[i].cpu = netPlayers == null && i >= humans;
                avatars[i].ultCooldown = avatars[i].ULT_COOLDOWN;
            }
            Link();
            Sound.PlayMusic(Sounds.FightMusic1 + musicIdx);
            // round starts at 0, so entering StartRound makes it round 1.
            ChangeState(FightState.StartRound);
            Camera();
        }

        void Link()
        {
            for (int i = 0; i < 2; i++)
            {
                avatars[i].engine = this;
                avatars[i].idx = i;
                avatars[i].enemy = avatars[1 - i];
            }
        }

        // loads a copy's state into this engine (rollback)
        public void CopyFrom(FightEngine src)
        {
            for (int i = 0; i < 2; i++)
            {
                // Fireballs are cloned below rather than shared, so stepping the copy cannot
                // change the source's list.
                avatars[i].CopyFrom(src.avatars[i]);
                wins[i] = src.wins[i];
            }
            fireballs.Clear();
            foreach (Fireball f in src.fireballs)
                fireballs.Add(f.Clone());
            playerWon = src.playerWon; round = src.round; nextFireballId = src.nextFireballId; roundWinner = src.roundWinner;
            stateTimer = src.stateTimer; roundTime = src.roundTime; gameState = src.gameState;
            camPos = src.camPos; view = src.view; projection = src.projection;
        }

        public static string CharacterName(CharacterType t, Player p = null)
        {
            switch (t)
            {
                case CharacterType.Custom: return p != null ? p.Gamertag.ToUpper() : "CUSTOM";
                case CharacterType.Random: return "RANDOM";
            }
            // Named characters are looked up in this table by their enum value.
            return new string[] { "RYAN", "BILL", "ALEX", "SID", "JIMMY", "MIKE", "CYNDI", "JILL" }[(int)t];
        }

        public static Avatar CreateAvatar(Player p, CharacterType t, Vector2 pos)
        {
            if (t == CharacterType.Random)
                t = (CharacterType)MyRandom.Next((int)CharacterType.Custom);
            switch (t)
            {
                case CharacterType.Abe: return new Fighters.Abe(p, pos);
                case CharacterType.Jeffy: return new Fighters.Jeffy(p, pos);
                case CharacterType.Li: return new Fighters.Li(p, pos);
                case CharacterType.Punk: return new Fighters.Punk(p, pos);
                case CharacterType.Alien: return new Fighters.Alien(p, pos);
                case CharacterType.Boxer: return new Fighters.Boxer(p, pos);
                case CharacterType.Cyndi: return new Fighters.Cyndi(p, pos);
                case CharacterType.Jill: return new Fighters.Jill(p, pos);
            }
            // Any type not listed above, including Custom, gets a CustomFighter.
            return new Fighters.CustomFighter(p, pos);
        }

        public virtual void ChangeState(FightState next)
        {
            gameState = next;
            stateTimer = 0;
            switch (next)
            {
                case FightState.StartRound:
                    round++;
                    roundTime = ROUND_TIME;
                    fireballs.Clear();
                    nextFireballId = 0;
                    for (int i = 0; i < 2; i++)
                    {
                        Avatar a = avatars[i];
                        a.Health = 100;
                        a._position = new Vector2(i == 0 ? -250 : 250, 0);
                        a.velocity = Vector2.Zero;
                        a.direction = i == 0 ? 1 : -1;
                        // Every round resets health, position, facing, motion and status timers.
                        // AI memory is cleared too, while wins and the ultimate cooldown carry
                        // over.
                        a.stun = a.shield = a.invincible = 0;
                        a.jumping = false;
                        a.PlayAnimation(a.stats.idle);
                        if (a.ai != null)
                        {
                            a.ai.processedFireballs.Clear();
                            a.ai.madeDecision = false;
                            a.ai.aiState = AIState.None;
                        }
                    }
                    // The announcer sound is capped at the fifth one: round 7 plays Round1 + 4.
                    Sound.Play(Sounds.Round1 + Math.Min(round - 1, 4));
                    break;
                case FightState.EndRound:
                    Sound.Play(Sounds.Gong);
                    // Perfect plays when the round winner still has full health.
                    if (roundWinner > 0 && avatars[roundWinner - 1].Health >= 100)
                        Sound.Play(Sounds.Perfect);
                    break;
                case FightState.Quit:
                    owner.Quit();
                    break;
            }
        }

        public void Update(GameTime gameTime)
        {
            if (netPlayers == null)
            {
                // Offline, an open menu freezes the fight entirely, and the first human to press
                // START opens the pause menu for that player.
                if (Game1.Menus.Count > 0)
                    return;
                for (int i = 0; i < humans; i++)
                    if (avatars[i].player.NewPress(MyInput.Input.START))
                    {
                        Game1.Menus.addChild(new Menus.PauseMenu(avatars[i].player.playerNum));
                        return;
                    }
            }
            float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;
            stateTimer += dt;
            switch (gameState)
            {
                case FightState.StartRound:
                    // The round intro lasts 2 seconds before fighting starts.
                    if (stateTimer >= 2)
                        ChangeState(FightState.Fighting);
                    break;
                case FightState.Fighting:
                    if (ROUNDTIMELIMIT)
                        roundTime = Math.Max(0, roundTime - dt);
                    break;
                case FightState.FightOver:
                case FightState.Quit:
                    // Once the fight is over or quitting, nothing more is simulated.
                    return;
            }
            for (int i = 0; i < 2; i++)
                avatars[i].Update(gameTime);
            CheckHits();
            UpdateFireballs(dt);
            Separate();
            Camera();
            // The list is walked backwards so that RemoveAt does not skip the following entry.
            for (int i = particles.Count - 1; i >= 0; i--)
            {
                Vector4 p = particles[i];
                p.W -= dt;
                if (p.W <= 0)
                    particles.RemoveAt(i);
                else
                    particles[i] = p;
            }

            Avatar a0 = avatars[0], a1 = avatars[1];
            if (gameState == FightState.Fighting && (a0.Dead || a1.Dead || (ROUNDTIMELIMIT && roundTime <= 0)))
            {
                // The round goes to the healthier avatar whether the round ended by K.O. or
                // time-out. For example, 40 against 35 gives player 1 the round. Equal health is a
                // draw, and no win is counted.
                roundWinner = a0.Health > a1.Health ? 1 : a1.Health > a0.Health ? 2 : 0;
                if (roundWinner > 0)
                    wins[roundWinner - 1]++;
                ChangeState(FightState.EndRound);
            }
            else if (gameState == FightState.EndRound)
            {
                Avatar w = roundWinner > 0 ? avatars[roundWinner - 1] : null;
                // After 1.5 s the round winner plays the win animation, but only while it is not
                // airborne, attacking, hurt or falling.
                if (w != null && stateTimer > 1.5f && w.AnimationType != AnimationType.Win && !w.IsAirbourne && !w.IsAttacking && !w.IsHurt && !w.IsFalling)
                    w.PlayAnimation(AnimationType.Win);
                if (stateTimer >= 4)
                {
                    // The fight ends 4 s into EndRound once a side has NUM_ROUNDS wins or the
                    // round cap is reached. With NUM_ROUNDS 2, two drawn rounds and a third round
                    // still end the fight after round 3. The overall winner is whoever has more
                    // wins.
                    if (wins[0] >= NUM_ROUNDS || wins[1] >= NUM_ROUNDS || round >= 2 * NUM_ROUNDS - 1)
                    {
                        playerWon = wins[0] > wins[1] ? 1 : wins[1] > wins[0] ? 2 : 0;
                        ChangeState(FightState.FightOver);
                    }
                    else
                        ChangeState(FightState.StartRound);
                }
            }
        }

        void CheckHits()
        {
            // Both hit tests run before any hit is applied, so when both attacks overlap in the
            // same frame, both connect whichever avatar comes first.
            bool[] hit = new bool[2];
            for (int i = 0; i < 2; i++)
            {
                Avatar a = avatars[i], d = avatars[1 - i];
                Rectangle h = a.HitArea;
                // An attack that has already connected is skipped, except a multi-hit one once its
                // _connected value passes 0.06.
                if (!a.IsAttacking || d.Dead || h == Rectangle.Empty || (a.animation.Connected && !(a.IsMultiHit && a.animation._connected > 0.06f)))
                    continue;
                hit[i] = h.Intersects(d.Collision) || h.Intersects(d.Collision2);
            }
            for (int i = 0; i < 2; i++)
                if (hit[i])
                    Connect(avatars[i], avatars[1 - i]);
        }

        void Connect(Avatar a, Avatar d)
        {
            AnimationType t = a.AnimationType;
            a.animation.Connected = true;
            if (t == AnimationType.Attack_Throw || t == AnimationType.Jeffy_SuperThrow)
            {
                // Because && binds tighter than ||, a normal throw also fails on a hurt defender,
                // while a super throw still grabs one. Note that Connected is already set above,
                // so a failed throw still counts as connected.
                if (d.IsAirbourne || d.IsFalling || d.IsThrown || d.IsHurt && t == AnimationType.Attack_Throw)
                    return;
                bool super = t == AnimationType.Jeffy_SuperThrow;
                a.PlayAnimation(super ? AnimationType.SuperThrow : AnimationType.Throw);
                d.PlayAnimation(super ? AnimationType.Hit_SuperThrown : AnimationType.Hit_Thrown);
                // The defender is placed 90 units in front of the thrower, facing it.
                d._position.X = a._position.X + a.direction * 90;
                d.direction = -a.direction;
                d.velocity = Vector2.Zero;
                if (d.ai != null)
                    d.ai.madeDecision = false;
                Sound.Play(Sounds.Throw);
                return;
            }
            // The impact point is the centre of the overlap between the hit area and the first
            // collision box it touches.
            Rectangle r = Rectangle.Intersect(a.HitArea, a.HitArea.Intersects(d.Collision) ? d.Collision : d.Collision2);
            bool hitIt = d.ReceiveHit(a, a.animation.Damage, t, new Vector2(r.Center.X, r.Center.Y));
            a.animation.justHit = hitIt;
            // A hit that ReceiveHit reports as not landing is treated as blocked.
            a.animation.justBlocked = a.animation.blocked = !hitIt;
        }

        public void CancelThrow()
        {
            // Only the first avatar found in a throw animation is handled. Both avatars play the
            // deflect animation and are pushed 400 units/s apart.
            for (int i = 0; i < 2; i++)
            {
                Avatar a = avatars[i];
                if (a.AnimationType == AnimationType.Throw || a.AnimationType == AnimationType.SuperThrow)
                {
                    a.PlayAnimation(AnimationType.DeflectedThrow);
                    a.enemy.PlayAnimation(AnimationType.DeflectedThrow);
                    a.velocity.X = -a.direction * 400;
                    a.enemy.velocity.X = a.direction * 400;
                    Sound.Play(Sounds.HeavyBlock);
                    return;
                }
            }
        }

        public void AddFireball(int owner, float x, float y, float vx, float vy, int damage, int size, int kind, AnimationType src)
        {
            fireballs.Add(new Fireball { id = nextFireballId++, owner = owner, Position = new Vector2(x, y), Velocity = new Vector2(vx, vy), damage = damage, size = size, kind = kind, src = src });
            // The hit area is a size-by-size square centred on the spawn point.
            fireballs[fireballs.Count - 1].HitArea = new Rectangle((int)x - size / 2, (int)y - size / 2, size, size);
        }

        void UpdateFireballs(float dt)
        {
            // The loop walks a snapshot because fireballs are removed inside it, and the Contains
            // check skips any fireball already removed as another's "other".
            foreach (Fireball f in fireballs.ToArray())
            {
                if (!fireballs.Contains(f))
                    continue;
                f.Position += f.Velocity * dt;
                f.HitArea = new Rectangle((int)f.Position.X - f.size / 2, (int)f.Position.Y - f.size / 2, f.size, f.size);
                Avatar d = avatars[1 - f.owner];
                // When two opposing fireballs overlap, the other one is removed here and f falls
                // through to the removal at the end, so both vanish.
                Fireball other = fireballs.Find(o => o.owner != f.owner && o.HitArea.Intersects(f.HitArea));
                if (other != null)
                {
                    fireballs.Remove(other);
                    TriggerParticle(ParticleType.FireballHit, f.Position);
                }
                else if (f.HitArea.Intersects(d.Collision) || f.HitArea.Intersects(d.Collision2))
                {
                    // A shield stops the damage, but the fireball is still removed.
                    if (d.shield > 0)
                        TriggerParticle(ParticleType.Magic, f.Position);
                    else
                    {
                        d.ReceiveHit(avatars[f.owner], f.damage, f.src, f.Position);
                        TriggerParticle(ParticleType.FireballHit, f.Position);
                    }
                }
                else if (f.Position.X > AVA_MIN_X - 400 && f.Position.X < AVA_MAX_X + 400 && f.Position.Y < 0)
                    continue;
                fireballs.Remove(f);
            }
        }

        void Separate()
        {
            Avatar a = avatars[0], b = avatars[1];
            float dx = b._position.X - a._position.X;
            if (Math.Abs(dx) < 100 && Math.Abs(a._position.Y - b._position.Y) < 200 && !a.animation.ignoreMinDistance && !b.animation.ignoreMinDistance)
            {
                // Overlap is split evenly between both avatars. For example, dx 60 moves each by
                // 20, leaving them 100 apart. Coinciding avatars separate along avatar 0's facing.
                float s = dx == 0 ? a.direction : Math.Sign(dx), push = (100 - Math.Abs(dx)) / 2;
                a._position.X -= s * push;
                b._position.X += s * push;
            }
            float mid = (a._position.X + b._position.X) / 2;
            for (int i = 0; i < 2; i++)
                avatars[i]._position.X = MathHelper.Clamp(avatars[i]._position.X, Math.Max(AVA_MIN_X, mid - 500), Math.Min(AVA_MAX_X, mid + 500));
        }

        void Camera()
        {
            // The camera follows the midpoint, clamped to between -320 and 320 so it never shows
            // beyond the arena.
            camPos = new Vector2(MathHelper.Clamp((avatars[0]._position.X + avatars[1]._position.X) / 2, AVA_MIN_X + 580, AVA_MAX_X - 580), 0);
            view = Matrix.CreateLookAt(new Vector3(camPos.X, 230, 1000), new Vector3(camPos.X, 230, 0), Vector3.Up);
            projection = Matrix.CreatePerspectiveFieldOfView(2 * (float)Math.Atan(0.36), 1280 / 720f, 10, 5000);
        }

        public virtual void TriggerParticle(ParticleType type, Vector2 pos)
        {
            // Particles live 0.3 s.
            particles.Add(new Vector4(pos, (float)type, 0.3f));
        }

        public void DisposeAll()
        {
            foreach (Avatar a in avatars)
                if (a != null)
                    a.xboxAvatar.UnloadAvatar();
            fireballs.Clear();
            particles.Clear();
            Sound.StopMusic();
            // Instance is cleared only when this engine is the registered one.
            if (Instance == this)
                Instance = null;
        }

        Vector2 ToScreen(Vector2 p, Vector2 offs)
        {
            // The camera centre maps to screen x 640, and world Y 0 maps to screen y 590, the top
            // of the floor band drawn in Render.
            return p - camPos + new Vector2(640, 590) + offs;
        }

        public void Render(Vector2 offs)
        {
            SpriteBatch sb = MovieClip.SpriteBatch;
            GraphicsDevice gd = Game1.Instance.GraphicsDevice;
            Texture2D px = Game1.pixel;
            sb.Draw(px, new Rectangle(0, 0, 1280, 590), new Color(40, 50, 90));
            sb.Draw(px, new Rectangle(0, 590, 1280, 130), new Color(70, 60, 50));
            // The sprite batch is ended so that the 3D avatars draw with depth testing, opaque
            // blending and no culling, then restarted for the 2D layers.
            sb.End();
            gd.DepthStencilState = DepthStencilState.Default;
            gd.BlendState = BlendState.Opaque;
            gd.RasterizerState = RasterizerState.CullNone;
            foreach (Avatar a in avatars)
                a.xboxAvatar.Draw();
            sb.Begin();

            foreach (Fireball f in fireballs)
            {
                Texture2D t = Game1.Instance.Content.Load<Texture2D>(fireballTex[f.kind]);
                Rectangle r = f.HitArea;
                Vector2 s = ToScreen(new Vector2(r.X, r.Y), offs);
                // The source is a square as wide as the texture's height at its left edge, flipped
                // for fireballs moving left.
                sb.Draw(t, new Rectangle((int)s.X, (int)s.Y, r.Width, r.Height), new Rectangle(0, 0, t.Height, t.Height), Color.White, 0, Vector2.Zero, f.Velocity.X < 0 ? SpriteEffects.FlipHorizontally : SpriteEffects.None, 0);
            }
            foreach (Vector4 p in particles)
            {
                Vector2 s = ToScreen(new Vector2(p.X, p.Y), offs);
                // A particle grows and fades as its life runs out: at W 0.3 it is 6 px wide and
                // fully opaque, and at W 0 it is 42 px and transparent.
                int size = (int)(120 * (0.35f - p.W));
                Color c = (ParticleType)p.Z == ParticleType.Block ? Color.LightBlue : (ParticleType)p.Z == ParticleType.Magic ? Color.Violet : Color.Orange;
                sb.Draw(px, new Rectangle((int)s.X - size / 2, (int)s.Y - size / 2, size, size), c * (p.W / 0.3f));
            }

            Texture2D bar = Game1.Instance.Content.Load<Texture2D>("gfx/lifebar");
            SpriteFont big = Game1.pixelFontBig, sml = Game1.pixelFontSml;
            for (int i = 0; i < 2; i++)
            {
                Avatar a = avatars[i];
                // Bar width is proportional to health, so Health 50 gives 250 px. Player 1's bar
                // is anchored at its inner edge and shrinks outward.
                int x = i == 0 ? 60 : 720, w = (int)(500 * a.Health / 100);
                sb.Draw(px, new Rectangle(x - 4, 36, 508, 38), Color.Black);
                sb.Draw(px, new Rectangle(x, 40, 500, 30), Color.DarkRed);
                sb.Draw(bar, new Rectangle(i == 0 ? x + 500 - w : x, 40, w, 30), Color.Yellow);
                // The ultimate bar fills as the cooldown runs down, reaching 200 px and turning
                // orange when the cooldown hits zero.
                int u = (int)(200 * MathHelper.Clamp(1 - a.ultCooldown / a.ULT_COOLDOWN, 0, 1));
                sb.Draw(px, new Rectangle(i == 0 ? x + 300 : x, 76, 200, 8), Color.Black);
                sb.Draw(px, new Rectangle(i == 0 ? x + 500 - u : x, 76, u, 8), a.ultCooldown <= 0 ? Color.Orange : Color.SteelBlue);
                MovieClip.MyDrawString(sml, CharacterName(a.stats.character, a.player), new Vector2(i == 0 ? x : x + 500, 90), i == 0 ? FontAlignment.Left : FontAlignment.Right, Color.White, Vector2.One, new Vector2(2));
                // One gold square is drawn per round won.
                for (int r = 0; r < wins[i]; r++)
                    sb.Draw(px, new Rectangle(i == 0 ? x + 480 - r * 30 : x + r * 30, 96, 20, 20), Color.Gold);
                // The opponent's combo count is drawn on this avatar's side once it reaches 2
                // hits.
                if (a.enemy.combo.Count >= 2)
                    MovieClip.MyDrawString(sml, a.enemy.combo.Count + " HITS", new Vector2(i == 0 ? 60 : 1220, 220), i == 0 ? FontAlignment.Left : FontAlignment.Right, Color.Orange, Vector2.One, new Vector2(2));
            }
            if (ROUNDTIMELIMIT)
                MovieClip.MyDrawString(big, ((int)Math.Ceiling(roundTime)).ToString(), new Vector2(640, 20), FontAlignment.CenterWidth, Color.White, Vector2.One, new Vector2(3));

            // A K.O. flash fades out over the first 0.5 s of EndRound, with alpha 1 - 2t.
            if (gameState == FightState.EndRound && stateTimer < 0.5f && (avatars[0].Dead || avatars[1].Dead))
                sb.Draw(Game1.Instance.Content.Load<Texture2D>("gfx/ko_flash"), new Rectangle(0, 0, 1280, 720), Color.White * (1 - stateTimer * 2));
            string msg = null;
            // The intro shows "ROUND n" for 1.3 s, then FIGHT!, which stays for the first 0.7 s of
            // Fighting. After a round, K.O. or TIME shows for 1.5 s, followed by the winner's name
            // or DRAW.
            if (gameState == FightState.StartRound)
                msg = stateTimer < 1.3f ? "ROUND " + round : "FIGHT!";
            else if (gameState == FightState.Fighting && stateTimer < 0.7f)
                msg = "FIGHT!";
            else if (gameState == FightState.EndRound || gameState == FightState.FightOver)
            {
                if (stateTimer < 1.5f && gameState == FightState.EndRound)
                    msg = avatars[0].Dead || avatars[1].Dead ? "K.O." : "TIME";
                else
                {
                    int w = gameState == FightState.FightOver ? playerWon : roundWinner;
                    msg = w == 0 ? "DRAW" : CharacterName(avatars[w - 1].stats.character, avatars[w - 1].player) + " WINS";
                }
            }
            if (msg != null)
                MovieClip.MyDrawString(big, msg, new Vector2(640, 280), FontAlignment.CenterWidth, Color.Gold, Vector2.One, new Vector2(4));
        }
    }
}
