using System;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;

namespace Menus
{
    /// <summary>
    /// This is the absolute base menu class for net code.
    /// It cannot be instantiated, as it is supposed to be used by common menus.
    /// </summary>
    public abstract class NetMenuInterface : Menu
    {
        #region Declarations

        /// <summary>
        /// The maximum amount of slots for player in a session.
        /// </summary>
        public const int MAX_SESSION_SIZE = 6;
        /// <summary>
        /// The minimum amount of slots for player in a session.
        /// </summary>
        public const int MIN_SESSION_SIZE = 2;
        /// <summary>
        /// The amount of slots for player in a session.
        /// </summary>
        public static int SESSION_SIZE = 6;

        /// <summary>
        /// The actual constructed session with any players that has joined the session.
        /// </summary>
        protected NetworkSession session_ = null;
        /// <summary>
        /// The collection of available network sessions.
        /// </summary>
        protected AvailableNetworkSessionCollection ansc = null;
        /// <summary>
        /// The available network session.
        /// </summary>
        protected AvailableNetworkSession ans = null;
        /// <summary>
        /// Checks if searching is active.
        /// </summary>
        protected bool isFinding_ = false;
        /// <summary>
        /// Checks if request of join has been initialized.
        /// </summary>
        protected bool isJoinInvite_ = false;
        /// <summary>
        /// Checks if requested join has been initialized.
        /// </summary>
        protected bool isJoin_ = false;
        /// <summary>
        /// Checks if session is currently under host action.
        /// </summary>
        protected bool isCreate_ = false;
        /// <summary>
        /// Used by create, join, and find to clean up any net activity.
        /// </summary>
        protected IAsyncResult async_ = null;
        /// <summary>
        /// Used to keep track of network errors when performing actions.
        /// </summary>
        protected string errorMessage = null;

        #endregion

        #region Session Cleanup

        /// <summary>
        /// Used to clean up any net activity performed by the user.
        /// </summary>
        public virtual void CloseAnyNetActivity()
        {
            // Finishes whichever asynchronous operation is pending by calling its End method,
            // which waits for it to complete. Only the first set flag is honoured, in the order
            // create, invite, join, find.
            if (async_ != null)
            {
                try
                {
                    if (isCreate_)
                        session_ = NetworkSession.EndCreate(async_);
                    else if (isJoinInvite_)
                        session_ = NetworkSession.EndJoinInvited(async_);
                    else if (isJoin_)
                        session_ = NetworkSession.EndJoin(async_);
                    else if (isFinding_)
                        NetworkSession.EndFind(async_);

                    // Should never happen
                    else
                        AvatarFighter.Game1.Log("Lost network session?");
                }
                catch (Exception e)
                {
                    // Errors are only logged, so closing always continues and clears the flags
                    // below.
                    AvatarFighter.Game1.Log(e.Message);
                }

                async_ = null;
                isJoin_ = false;
                isJoinInvite_ = false;
                isFinding_ = false;
                isCreate_ = false;
            }

            // This also disposes a session that a pending create or join has just produced.
            // Closing therefore leaves no session at all.
            if (session_ != null)
            {
                try
                {
                    session_.Dispose();
                }
                catch (Exception e)
                {
                   AvatarFighter.Game1.Log(e.Message);
                }
                // The field is nulled even if Dispose threw, so a repeated call does nothing.
                session_ = null;
            }
        }

        #endregion
    }
}
