/*
 * Builds the top-level mode menu and runs a timed fade before leaving it. Make fills the list with
 * items whose actions replace the contents of Game1.Menus, open the buy menu, or exit the game.
 * The constructor calls Make, and Update calls it again when the trial ends. Update first gives
 * control to the overlay flagged by zalnorelGames, then advances timer for the fade. Once started
 * is set and timer passes 0.65 s, Update opens the next menu. Render draws the frame, the cursor,
 * the scroll glyphs and a black overlay whose opacity follows timer.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using MovieClips;
using AvatarFighter;

namespace Menus
{
  public class MainMenu : Menu
  {
    /// <summary>
    /// Nonzero starts the fade-and-switch in Update: 1 opens CharacterMenu(false), 2 calls
    /// VSCharacterMenu.AddVSMenu, and 0 keeps the menu idle.
    /// </summary>
    protected int started = 0;
    /// <summary>
    /// While true, timer counts down, menu input is skipped and Render keeps drawing the black
    /// overlay.
    /// </summary>
    public bool transOn = false;
    public float timer = 0;
    /// <summary>
    /// Holds isTrial as seen by the last Make; Update compares the two to notice the game leaving
    /// trial.
    /// </summary>
    private bool trialMenu = false;
    /// <summary>
    /// While true, Update only watches for B, and Render draws zalnorelTex over everything else.
    /// </summary>
    private bool zalnorelGames = false;
    private Texture2D zalnorelTex;

    public MainMenu()
      : base(1)
    {
      MovedUp += new EventHandler(ScrollPastTopVisible);
      MovedDown += new EventHandler(ScrollPastBottomVisible);
      zalnorelTex = Game1.Instance.Content.Load<Texture2D>("gfx/ui_zalnorelGames");
      Make();
      for (int i = maxShown; i < Count; ++i)
        this[i].visible = false;
    }

    private void Make()
    {
      if (Game1.avatarsLoaded > 0)
        Game1.Log("avatars left loaded: " + Game1.avatarsLoaded.ToString());
      if (Game1.music == null)
        Sound.PlayMusic(Sounds.MenuMusic);

      int menuStartX = 450;
      int menuStartY = 410;
      this.selectedIndex = 0;
      this.trialMenu = Game1.isTrial;
      this.Clear();
      this.menuWrapping = true;

      this.font = Game1.pixelFontBig;

      this.menuWrapping = false;
      this.font = Game1.Instance.Content.Load<SpriteFont>("fonts/pixel_48");
      // Each item's y is Count * scrollHeight + menuStartY, read before addChild, so the items
      // stack one row apart from 410 downward.
      MenuItem item = new MenuItem(new Vector2(menuStartX, this.Count * this.scrollHeight + menuStartY), "OFFLINE MODE", () =>
      {
        Game1.Menus.Clear();
        Game1.Menus.addChild(new OfflineMenu());
      }, this, FontAlignment.Left);
      this.addChild(item);

      // Checks run in order: not signed in shows an alert, a trial opens the buy menu, no
      // online-session privilege shows an alert, and only then does XboxLiveMenu open.
      item = new MenuItem(new Vector2(menuStartX, this.Count * this.scrollHeight + menuStartY), "XBOX LIVE", () =>
      {
        if (Game1.Player.gamer == null)
          Guide.BeginShowMessageBox("Alert", "You must be signed in to access XBOX LIVE features.", new string[] { "OK" }, 0, MessageBoxIcon.Alert, null, null);
        else if (Game1.isTrial)
          MainMenu.BuyMenu(playerNum);
        else if (!Game1.Player.gamer.Privileges.AllowOnlineSessions)
          Guide.BeginShowMessageBox("Alert", "An XBOX LIVE Gold membership is required to play online.", new string[] { "OK" }, 0, MessageBoxIcon.Alert, null, null);
        else
        {
          Game1.Menus.Clear();
          Game1.Menus.addChild(new XboxLiveMenu());
        }
      }, this, FontAlignment.Left);
      this.addChild(item);

      item = new MenuItem(new Vector2(menuStartX, this.Count * this.scrollHeight + menuStartY), "TRAINING", () =>
      {
        Game1.Menus.Clear();
        Game1.Menus.addChild(new CharacterMenu(true));
      }, this, FontAlignment.Left);
      this.addChild(item);
      // PURCHASE is added only in trial, so the list holds six items in trial and five otherwise.
      if (Game1.isTrial)
      {
        item = new MenuItem(new Vector2(menuStartX, this.Count * this.scrollHeight + menuStartY), "PURCHASE", () =>
        {
          MainMenu.BuyMenu(playerNum);
        }, this, FontAlignment.Left);
        this.addChild(item);
      }
      item = new MenuItem(new Vector2(menuStartX, this.Count * this.scrollHeight + menuStartY), "OPTIONS", () =>
        {
          Game1.Menus.Clear();
          Game1.Menus.addChild(new OptionsMenu());
        }, this, FontAlignment.Left);
      this.addChild(item);
      item = new MenuItem(new Vector2(menuStartX, this.Count * this.scrollHeight + menuStartY), "EXIT", () =>
      {
        Sound.Shutdown();
        Game1.Instance.Exit();
      }, this, FontAlignment.Left);
      this.addChild(item);

      // Only the first maxShown items start visible; the rest appear as the list scrolls.
      for (int i = maxShown; i < Count; i++)
        this[i].visible = false;

      // Backing out replaces the menu stack with StartMenu.
      back_Func = () =>
        {
          Game1.Menus.replaceChildren(new StartMenu());
        };
    }

    public static void BuyMenu(int p)
    {
      Game1.buyMenu = new BuyMenu(p);
    }

    public override void Update(GameTime gameTime)
    {
      if (zalnorelGames)
      {
        if (Game1.Player.NewPress(MyInput.Input.B))
          zalnorelGames = false;
        return;
      }
      // Once the game stops being a trial, Make rebuilds the list without PURCHASE and resets the
      // selection; trialMenu then matches again, so the rebuild runs once.
      if (Game1.isTrial != trialMenu)
      {
        if(!Game1.isTrial)
        {
          Make();
        }
      }
      if (transOn)
      {
        // transOn clears only after timer has gone negative, so the overlay lasts one frame past
        // zero.
        if (timer < 0)
          transOn = false;
        timer -= (float)gameTime.ElapsedGameTime.TotalSeconds;
      }
      else
      {
        if (started > 0)
          timer += (float)gameTime.ElapsedGameTime.TotalSeconds;
      }
      if (!transOn)
        base.Update(gameTime);
      // Render reaches full black at 0.5 s, because alpha is timer / 0.5, and the switch waits
      // until 0.65 s, after the screen is already dark.
      if (timer > .65f && started > 0)
      {
        switch (started)
        {
          case 1:
            Game1.Menus.Clear();
            Game1.Menus.addChild(new CharacterMenu(false));
            break;
          case 2:
            VSCharacterMenu.AddVSMenu();
            break;
        }
      }
    }

    public override void Render(Vector2 offs)
    {
      Color c = new Color(new Vector4(.65f, .75f, 1f, 1f) * .6f);
      MovieClip.DrawRoundedRectangle(new Rectangle(305, 385, 688, 260));
      MovieClip.SpriteBatch.Draw(Menu.UI_MainBG, Vector2.Zero, Color.White);

      MovieClip.SpriteBatch.Draw(Menu.UI_Icon, new Vector2(395, SelectedItem.y+ 17),
        new Rectangle(0, 86, 34, 34), Color.White);

      // firstVisible above zero means items are hidden above the window, so a glyph is drawn over
      // the list; the lower glyph is drawn while items remain past the last visible row.
      if (firstVisible > 0)
      {
        MovieClip.MyDrawString(Game1.pixelFontBig, ((char)129).ToString(), new Vector2(640, 380), FontAlignment.CenterWidth, c);
      }
      if (firstVisible < Count - maxShown)
      {
        MovieClip.MyDrawString(Game1.pixelFontBig, ((char)128).ToString(), new Vector2(640, 610), FontAlignment.CenterWidth, c);
      }
      base.Render(offs);
      if (started > 0 || transOn)
      {
        // For example, a timer of 0.25 gives alpha 0.5, and any timer of 0.5 or more is fully
        // opaque.
        float tintAlpha = MathHelper.Clamp(timer / .5f, 0f, 1f);
        MovieClip.SpriteBatch.Draw(Game1.pixel, new Rectangle(0, 0, 1280, 720), new Color(0, 0, 0, tintAlpha));
      }
      if (zalnorelGames)
      {
        MovieClip.SpriteBatch.Draw(zalnorelTex, Vector2.Zero, Color.White);
        MovieClip.MyDrawString(Game1.pixelFontSml, ((char)139).ToString() + " BACK", new Vector2(1000, 575), FontAlignment.CenterWidth, Color.White);
      }
    }
  }
}
