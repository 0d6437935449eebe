/*
 * Builds a four-item network setup menu and draws it each frame. The "PRIVATE:" item flips the
 * priv flag and "LOBBY SIZE:" cycles the shared NetMenuInterface.SESSION_SIZE. When "CREATE MATCH"
 * or "CREATE LOBBY" is chosen, it reads the flag and swaps in a NetInProgressMenu in either the
 * private or public host state. Render shows the current values beside items 2 and 3. Back returns
 * to XboxLiveMenu.
 */
using Microsoft.Xna.Framework;
using MovieClips;
using Microsoft.Xna.Framework.Graphics;

namespace Menus
{
	public class CreateMatchMenu : Menu
	{
		/// <summary>
		/// Starts false and is read only when a create item runs, so the toggle affects the next
		/// create.
		/// </summary>
		private bool priv;

		public CreateMatchMenu()
			: base ()
		{
			this.font = AvatarFighter.Game1.MainMenuFont;

			int startX = 450, startY = 410, spacingY = 52;
			this.Clear ();

			font = AvatarFighter.Game1.pixelFontBig;
			menuWrapping = false;

			// This loaded font replaces the two earlier assignments.
			font = AvatarFighter.Game1.Instance.Content.Load<SpriteFont> ("fonts/pixel_48");

			// Count grows with each addChild, so the items stack 52 px apart at y 410, 462, 514
			// and 566.
			MenuItem m = new MenuItem (new Vector2 (startX, Count * spacingY + startY),
				"CREATE MATCH",
				delegate
			{
				if (priv)
					AvatarFighter.Game1.Menus.replaceChildren(new NetInProgressMenu(NetInProgressMenu.GameState.BeginPrivateHost));
				else
					AvatarFighter.Game1.Menus.replaceChildren (new NetInProgressMenu (NetInProgressMenu.GameState.BeginHost));
			}, this, FontAlignment.Left);
			this.addChild (m);

			m = new MenuItem (new Vector2 (startX, Count * spacingY + startY),
				"CREATE LOBBY",
				delegate
			{
				if (priv)
					AvatarFighter.Game1.Menus.replaceChildren(new NetInProgressMenu(NetInProgressMenu.GameState.BeginPrivateRoom));
				else
					AvatarFighter.Game1.Menus.replaceChildren (new NetInProgressMenu (NetInProgressMenu.GameState.BeginRoom));
			}, this, FontAlignment.Left);
			this.addChild (m);

			m = new MenuItem (new Vector2 (startX, Count * spacingY + startY),
				"PRIVATE:",
				delegate
			{
				priv = !priv;
			}, this, FontAlignment.Left);
			this.addChild (m);

			m = new MenuItem (new Vector2 (startX, Count * spacingY + startY),
				"LOBBY SIZE:",
				delegate
			{
				NetMenuInterface.SESSION_SIZE++;
				// Going past the maximum wraps back to the minimum.
				if (NetMenuInterface.SESSION_SIZE > NetMenuInterface.MAX_SESSION_SIZE)
				{
					NetMenuInterface.SESSION_SIZE = NetMenuInterface.MIN_SESSION_SIZE;
				}
			}, this, FontAlignment.Left);
			this.addChild (m);

			this.back_Func = delegate
			{
				AvatarFighter.Game1.Menus.replaceChildren(new XboxLiveMenu());
			};
		}

		public override void Render (Vector2 offs)
		{
			MovieClips.MovieClip.DrawRoundedRectangle (new Rectangle(305, 385, 688, 260));
			MovieClips.MovieClip.SpriteBatch.Draw (Menu.UI_MainBG, new Vector2 (), Color.White);
			MovieClips.MovieClip.SpriteBatch.Draw (Menu.UI_Icon, new Vector2 (this.SelectedItem.Position.X - 50, this.SelectedItem.Position.Y+15), new Rectangle (0, 86, 34, 34), Color.White);

			// Indexes 2 and 3 depend on the order the items were added, so reordering items moves
			// these labels.
			MovieClips.MovieClip.MyDrawString (AvatarFighter.Game1.pixelFontBig, priv ? "ON" : "OFF", this[2].Position+new Vector2(280, 0),  MovieClips.FontAlignment.Left, Color.White);
			MovieClips.MovieClip.MyDrawString (AvatarFighter.Game1.pixelFontBig, NetMenuInterface.SESSION_SIZE.ToString(), this[3].Position+new Vector2(370, 0),  MovieClips.FontAlignment.Left, Color.White);

			base.Render (offs);
		}
	}
}
