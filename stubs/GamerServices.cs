// Stands in for XNA 4.0 Microsoft.Xna.Framework.GamerServices (Xbox sign-in, profiles, privileges, Guide, trial):
// one local profile per pad, gamertag from AVATARFIGHTER_GAMERTAG, the game stays in trial unless a test sets Guide.SimulateTrialMode.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Threading;
using Microsoft.Xna.Framework;

namespace Microsoft.Xna.Framework.GamerServices
{
    internal sealed class DoneResult : IAsyncResult
    {
        public object Result;
        public object AsyncState { get; set; }
        public WaitHandle AsyncWaitHandle { get { return new ManualResetEvent(true); } }
        public bool CompletedSynchronously { get { return true; } }
        public bool IsCompleted { get { return true; } }

        public static IAsyncResult Complete(object result, AsyncCallback callback, object state)
        {
            DoneResult r = new DoneResult { Result = result, AsyncState = state };
            if (callback != null)
                callback(r);
            return r;
        }
    }

    public abstract class Gamer
    {
        static SignedInGamerCollection signedInGamers = new SignedInGamerCollection(new List<SignedInGamer>());

        public static SignedInGamerCollection SignedInGamers { get { return signedInGamers; } }

        public string Gamertag { get; protected set; }

        protected Gamer()
        { }

        protected Gamer(string gamertag)
        {
            Gamertag = gamertag;
        }

        public GamerProfile GetProfile()
        {
            return new GamerProfile();
        }

        public IAsyncResult BeginGetProfile(AsyncCallback callback, object state)
        {
            return DoneResult.Complete(new GamerProfile(), callback, state);
        }

        public GamerProfile EndGetProfile(IAsyncResult result)
        {
            return (GamerProfile)((DoneResult)result).Result;
        }
    }

    public sealed class SignedInGamerCollection : ReadOnlyCollection<SignedInGamer>
    {
        internal SignedInGamerCollection(IList<SignedInGamer> list) : base(list)
        { }

        public SignedInGamer this[PlayerIndex index]
        {
            get
            {
                foreach (SignedInGamer g in this)
                    if (g.PlayerIndex == index)
                        return g;
                return null;
            }
        }

        internal void Add(SignedInGamer g)
        {
            Items.Add(g);
        }
    }

    public sealed class SignedInGamer : Gamer
    {
        public static event EventHandler<SignedInEventArgs> SignedIn;
        public static event EventHandler<SignedOutEventArgs> SignedOut;

        internal static List<SignedInGamer> pendingSignIns = new List<SignedInGamer>();

        PlayerIndex playerIndex;
        GamerPrivileges privileges = new GamerPrivileges();

        internal SignedInGamer(string gamertag, PlayerIndex index) : base(gamertag)
        {
            playerIndex = index;
        }

        public PlayerIndex PlayerIndex { get { return playerIndex; } }
        public GamerPrivileges Privileges { get { return privileges; } }

        internal static void RaisePending()
        {
            while (pendingSignIns.Count > 0)
            {
                SignedInGamer g = pendingSignIns[0];
                pendingSignIns.RemoveAt(0);
                if (SignedIn != null)
                    SignedIn(null, new SignedInEventArgs(g));
            }
        }
    }

    public sealed class GamerProfile : IDisposable
    {
        // a blank 64x64 grey PNG
        static readonly byte[] picture = Convert.FromBase64String(
            "iVBORw0KGgoAAAANSUhEUgAAAEAAAABACAAAAACPAi4CAAAAKUlEQVR42u3MQREAAAwCIKMb3RD77SAA6VEEAoFAIBAIBAKBQCAQfA8G320AeXC6efoAAAAASUVORK5CYII=");

        public Stream GetGamerPicture()
        {
            return new MemoryStream(picture, false);
        }

        public void Dispose()
        { }
    }

    public enum GamerPrivilegeSetting { Blocked, FriendsOnly, Everyone }

    public class GamerPrivileges
    {
        public bool AllowOnlineSessions { get { return true; } }
        public bool AllowPurchaseContent { get { return true; } }
        public GamerPrivilegeSetting AllowProfileViewing { get { return GamerPrivilegeSetting.Everyone; } }
    }

    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game) : base(game)
        { }

        public override void Update(GameTime gameTime)
        {
            SignedInGamer.RaisePending();
            base.Update(gameTime);
        }
    }

    public class SignedInEventArgs : EventArgs
    {
        public SignedInEventArgs(SignedInGamer gamer)
        {
            Gamer = gamer;
        }
        public SignedInGamer Gamer { get; private set; }
    }

    public class SignedOutEventArgs : EventArgs
    {
        public SignedOutEventArgs(SignedInGamer gamer)
        {
            Gamer = gamer;
        }
        public SignedInGamer Gamer { get; private set; }
    }

    public class InviteAcceptedEventArgs : EventArgs
    {
        public InviteAcceptedEventArgs(SignedInGamer gamer, bool isCurrentSession)
        {
            Gamer = gamer;
            IsCurrentSession = isCurrentSession;
        }
        public SignedInGamer Gamer { get; private set; }
        public bool IsCurrentSession { get; private set; }
    }

    public enum MessageBoxIcon { None, Error, Warning, Alert }

    public static class Guide
    {
        public static bool SimulateTrialMode { get; set; } = true;

        public static bool IsTrialMode { get { return SimulateTrialMode; } }

        public static bool IsVisible { get { return false; } }

        // Signs a local profile in on the pad of the player who asked (the keyboard player before anyone pressed START).
        // AVATARFIGHTER_GAMERTAG names it; set but empty, no profile signs in.
        public static void ShowSignIn(int paneCount, bool onlineOnly)
        {
            PlayerIndex pad = AvatarFighter.Game1.Player != null ? AvatarFighter.Game1.Player.Input.playerIndex : MyInput.Input.keyInputPlayer;
            string tag = Environment.GetEnvironmentVariable("AVATARFIGHTER_GAMERTAG");
            if (tag == "" || Gamer.SignedInGamers[pad] != null)
                return;
            if (tag == null)
                tag = "Player" + ((int)pad + 1);
            else if (pad != PlayerIndex.One)
                tag += (int)pad + 1;
            SignedInGamer g = new SignedInGamer(tag, pad);
            Gamer.SignedInGamers.Add(g);
            SignedInGamer.pendingSignIns.Add(g);
        }

        public static void ShowMarketplace(PlayerIndex player)
        {
            Console.WriteLine("Marketplace: nothing to buy here; the game stays in trial mode.");
        }

        public static IAsyncResult BeginShowMessageBox(string title, string text, IEnumerable<string> buttons, int focusButton, MessageBoxIcon icon, AsyncCallback callback, object state)
        {
            Console.WriteLine(title + ": " + text);
            return DoneResult.Complete((int?)focusButton, callback, state);
        }

        public static int? EndShowMessageBox(IAsyncResult result)
        {
            return (int?)((DoneResult)result).Result;
        }
    }
}
