/*
 * Shows game settings as a scrolling seven-item list and edits shared static settings in place.
 * Left and right in Update call MenuDecrement or MenuIncrement, which pick the setting by
 * comparing SelectedItem with the stored items and then change difficulty, rounds, time limit,
 * music or sound. A credits mode takes over Update and Render, scrolling a texture until it runs
 * past its end or B is held. A two-step button combination sets Game1.LobbyEnabled. Render prints
 * each current value beside its label, and backing out saves the settings and returns to MainMenu.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using MovieClips;
using Microsoft.Xna.Framework.Graphics;
using AvatarFighter;

namespace Menus
{
  public class OptionsMenu : Menu
  {
    /// <summary>
    /// These items are kept so MenuDecrement, MenuIncrement and Render can match SelectedItem by
    /// reference and place value text beside each label.
    /// </summary>
    MenuItem m_rounds, m_music, m_sound, m_time, m_control, m_diff;

    bool rollCredits = false;
    /// <summary>
    /// Top-left of the source rectangle cut from creds; changing its Y scrolls the credits.
    /// </summary>
    Vector2 credPos;
    Texture2D creds;
    /// <summary>
    /// First step of a hidden button sequence; once set, it stays true for the lifetime of this
    /// menu.
    /// </summary>
    bool lobbyPart1 = false;

    public OptionsMenu()
      : base(1)
    {
      int menuStartX = 380;
      int menuStartY = 460;
      this.scrollHeight = 42;
      MovedUp += new EventHandler(ScrollPastTopVisible);
      MovedDown += new EventHandler(ScrollPastBottomVisible);
      // Only five of the seven items show at once; the others scroll in.
      maxShown = 5;
      menuWrapping = false;
      this.creds = Game1.Instance.Content.Load<Texture2D>("gfx/credits");
      // With scrollHeight 42, the items land at y 460, 502, 544 and so on, one per row.
      m_diff = new MenuItem(new Vector2(menuStartX, this.Count * this.scrollHeight + menuStartY), "DIFFICULTY:", () =>
      {
        MenuIncrement();
      }, this, FontAlignment.Left);
      this.addChild(m_diff);
      m_rounds = new MenuItem(new Vector2(menuStartX, this.Count * this.scrollHeight + menuStartY), "ROUNDS:", () =>
      {
        // Pressing this item swaps rounds between 2 and 3: at 3 it drops to 2, and at 2
        // MenuIncrement raises it to 3.
        if (m_rounds == SelectedItem && MyFightEngine.FightEngine.NUM_ROUNDS > 2)
          MyFightEngine.FightEngine.NUM_ROUNDS = 2;
        else
          MenuIncrement();
      }, this, FontAlignment.Left);
      this.addChild(m_rounds);
      m_music = new MenuItem(new Vector2(menuStartX, this.Count * this.scrollHeight + menuStartY), "MUSIC:", () =>
      {
        MenuIncrement();
      }, this, FontAlignment.Left);
      this.addChild(m_music);
      m_sound = new MenuItem(new Vector2(menuStartX, this.Count * this.scrollHeight + menuStartY), "SOUND FX:", () =>
      {
        MenuIncrement();
      }, this, FontAlignment.Left);
      this.addChild(m_sound);
      m_time = new MenuItem(new Vector2(menuStartX, this.Count * this.scrollHeight + menuStartY), "TIME LIMIT:", () =>
      {
        MenuIncrement();
      }, this, FontAlignment.Left);
      this.addChild(m_time);
      m_control = new MenuItem(new Vector2(menuStartX, this.Count * this.scrollHeight + menuStartY), "CONTROL CONFIG", () =>
      {
        // This menu passes itself to ConfigMenu and is replaced on the menu stack.
        Game1.Menus.replaceChildren(new ConfigMenu(this,1));
      }, this, FontAlignment.Left);
      this.addChild(m_control);
      MenuItem item = new MenuItem(new Vector2(menuStartX, this.Count * this.scrollHeight + menuStartY), "CREDITS", () =>
      {
        this.credPos = new Vector2(0, -120f);
        this.rollCredits = true;
      }, this, FontAlignment.Left);
      this.addChild(item);

      for (int i = maxShown; i < Count; i++)
        this[i].visible = false;

      // Backing out rebuilds MainMenu, copies the player's state into MainPlayerSettings and
      // writes those settings to the storage container.
      back_Func = () =>
        {
          Game1.Menus.Clear();
          Game1.Menus.addChild(new MainMenu());
          Game1.MainPlayerSettings.UpdateFromPlayer(Game1.Player);
          MainPlayerSettings.WriteSettings(Storage.StorageContainer, Game1.MainPlayerSettings);
        };
    }

    /// <summary>
    /// Steps the selected setting down. Each check compares SelectedItem by reference, so at most
    /// one setting changes per call.
    /// </summary>
    public void MenuDecrement()
    {
      if (m_diff == this.SelectedItem)
      {
        if (Game1.isTrial)
          MainMenu.BuyMenu(playerNum);
        else
        {
          // Difficulty wraps: stepping below the first value goes to Hard.
          AIBrain.DIFFICULTYSETTING--;
          if (AIBrain.DIFFICULTYSETTING < 0)
            AIBrain.DIFFICULTYSETTING = AIBrain.AI_Difficulty.Hard;
        }
      }
      // Rounds stay between 2 and 3: the decrement stops at 2 and the increment stops at 3.
      if (m_rounds == this.SelectedItem && MyFightEngine.FightEngine.NUM_ROUNDS > 2)
        MyFightEngine.FightEngine.NUM_ROUNDS--;
      // On/off settings toggle the same way whichever direction is pressed.
      if (m_time == this.SelectedItem)
        MyFightEngine.FightEngine.ROUNDTIMELIMIT = !MyFightEngine.FightEngine.ROUNDTIMELIMIT;
      if (m_sound == this.SelectedItem)
        Game1.sfxEnabled = !Game1.sfxEnabled;
      if (m_music == this.SelectedItem)
      {
        Game1.musicEnabled = !Game1.musicEnabled;
        // Music starts or stops at once to match the new flag.
        if (Game1.musicEnabled)
          Sound.PlayMusic(Sounds.MenuMusic);
        else
          Sound.StopMusic(AudioStopOptions.AsAuthored);
      }
      // Postfix decrement: currDelay gets repeatDelay's value from before it drops by one, and
      // Update applies left/right only once currDelay is at or below zero.
      this.currDelay = repeatDelay--;
    }

    public void MenuIncrement()
    {
      if (m_diff == this.SelectedItem)
      {
        // Trial players get the buy menu instead of a difficulty change.
        if (Game1.isTrial)
          MainMenu.BuyMenu(playerNum);
        else
        {
          AIBrain.DIFFICULTYSETTING++;
          // Stepping past Hard wraps back to Easy.
          if (AIBrain.DIFFICULTYSETTING > AIBrain.AI_Difficulty.Hard)
            AIBrain.DIFFICULTYSETTING = AIBrain.AI_Difficulty.Easy;
        }
      }
      if (m_sound == this.SelectedItem)
        Game1.sfxEnabled = !Game1.sfxEnabled;
      if (m_time == this.SelectedItem)
        MyFightEngine.FightEngine.ROUNDTIMELIMIT = !MyFightEngine.FightEngine.ROUNDTIMELIMIT;
      if (m_rounds == this.SelectedItem && MyFightEngine.FightEngine.NUM_ROUNDS < 3)
        MyFightEngine.FightEngine.NUM_ROUNDS++;
      if (m_music == this.SelectedItem)
      {
        Game1.musicEnabled = !Game1.musicEnabled;
        if (Game1.musicEnabled)
          Sound.PlayMusic(Sounds.MenuMusic);
        else
          Sound.StopMusic(AudioStopOptions.AsAuthored);
      }
      this.currDelay = repeatDelay--;
    }


    public override void Update(GameTime gameTime)
    {
      // The held-button value must equal exactly the sum of these bits, so no other button may be
      // held at the same time.
      if (Game1.Player.Input.toInt == (1 << MyInput.Input.LBUMPER) + (1 << MyInput.Input.RBUMPER))
      {
        lobbyPart1 = true;
      }

      // After both bumpers, holding X, Y and BACK together enables the lobby; because lobbyPart1
      // persists, the two steps can be separated in time.
      if (lobbyPart1 && Game1.Player.Input.toInt == (1 << MyInput.Input.X) + (1 << MyInput.Input.Y) + (1 << MyInput.Input.BACK))
      {
        Game1.LobbyEnabled = true;
      }

      if (this.rollCredits)
      {
        // Credits scroll at 70 px/s, at 300 with DOWN, and backward at 150 with UP. Starting from
        // -120, the default speed takes about 17 s to pass 1080 and close.
        float cs = 70f;
        if (Player.Input.buttons[MyInput.Input.DOWN])
          cs = 300;
        if (Player.Input.buttons[MyInput.Input.UP])
          cs = -150;
        this.credPos.Y += (float)(gameTime.ElapsedGameTime.TotalSeconds * cs);
        if (this.credPos.Y > 1080 || Player.Input.buttons[MyInput.Input.B])
          this.rollCredits = false;
      }
      else
      {
        // Left/right act only after currDelay has run down, and all menu input is skipped while
        // the credits roll.
        if (currDelay <= 0)
        {
          if (Player.Input.buttons[MyInput.Input.LEFT])
            MenuDecrement();
          if (Player.Input.buttons[MyInput.Input.RIGHT])
            MenuIncrement();
        }
        base.Update(gameTime);
      }
    }

    public override void Render(Vector2 offs)
    {
      Color c = new Color(new Vector4(.65f, .75f, 1f, 1f) * .6f);
      MovieClip.DrawRoundedRectangle(new Rectangle(305, 355, 688, 300));
      MovieClip.SpriteBatch.Draw(Menu.UI_MainBG, Vector2.Zero, Color.White);

      if (rollCredits)
      {
        // A 225-pixel-tall band of creds starting at credPos.Y is drawn centred at y 418, and the
        // return keeps the menu hidden meanwhile.
        MovieClip.SpriteBatch.Draw(creds, new Vector2(640 - creds.Width / 2, 418),
          new Rectangle((int)credPos.X, (int)credPos.Y, creds.Width, 225), Color.White);
        return;
      }

      if (firstVisible > 0)
        MovieClip.MyDrawString(Game1.pixelFontBig, ((char)129).ToString(), new Vector2(640, 350), FontAlignment.CenterWidth, c);
      // With seven items and five shown, the lower glyph shows while firstVisible is below 2.
      if (firstVisible < Count - maxShown)
        MovieClip.MyDrawString(Game1.pixelFontBig, ((char)128).ToString(), new Vector2(640, 575), FontAlignment.CenterWidth, c);

      MovieClip.SpriteBatch.Draw(Menu.UI_Icon, new Vector2(SelectedItem.Position.X - 50, SelectedItem.Position.Y),
        new Rectangle(0, 86, 34, 34), Color.White);

      MovieClip.MyDrawString(Game1.pixelFontSml, ((char)136).ToString() + " CHANGE " + ((char)139).ToString() + " BACK"
      , new Vector2(640, 625), FontAlignment.Center, Color.White);
      // Values sit 250 px right of their labels. Difficulty, time and rounds are skipped when
      // scrolled out, while music and sound are drawn without a visibility check.
      if (m_diff.visible)
        MovieClip.MyDrawString(this.font, AIBrain.DIFFICULTYSETTING.ToString().ToUpper(), new Vector2(m_diff.Position.X + 250, m_diff.Position.Y), FontAlignment.Left, Color.White);
      if (m_time.visible)
        MovieClip.MyDrawString(this.font, MyFightEngine.FightEngine.ROUNDTIMELIMIT ? "ON" : "OFF", new Vector2(m_time.Position.X + 250, m_time.Position.Y), FontAlignment.Left, Color.White);
      MovieClip.MyDrawString(this.font, Game1.musicEnabled ? "ON" : "OFF", new Vector2(m_music.Position.X + 250, m_music.Position.Y), FontAlignment.Left, Color.White);
      MovieClip.MyDrawString(this.font, Game1.sfxEnabled ? "ON" : "OFF", new Vector2(m_sound.Position.X + 250, m_sound.Position.Y), FontAlignment.Left, Color.White);
      if (m_rounds.visible)
        MovieClip.MyDrawString(this.font, MyFightEngine.FightEngine.NUM_ROUNDS.ToString(), new Vector2(m_rounds.Position.X + 250, m_rounds.Position.Y), FontAlignment.Left, Color.White);
      base.Render(offs);
    }
  }
}
