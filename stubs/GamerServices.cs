// Stand-in for Microsoft.Xna.Framework.GamerServices (Xbox LIVE sign-in, the Marketplace and the
// Guide), which MonoGame does not have and which is not rebuilt here. Nobody is signed in, the game
// is always in trial mode (unpaid), and a message box or the marketplace is written as one line to
// standard output. Only the members the game calls are here.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.GamerServices
{
    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game)
            : base(game)
        {
        }
    }

    public enum MessageBoxIcon
    {
        None,
        Error,
        Warning,
        Alert,
    }

    public static class Guide
    {
        /// <summary>
        /// Always true: nothing here can buy the game. Only a test may set it.
        /// </summary>
        public static bool IsTrialMode { get; internal set; } = true;

        public static void ShowMarketplace(PlayerIndex player)
        {
            Console.WriteLine("Marketplace ({0}): Purchase Full Version", player);
        }

        public static IAsyncResult BeginShowMessageBox(PlayerIndex player, string title, string text, IEnumerable<string> buttons,
            int focusButton, MessageBoxIcon icon, AsyncCallback callback, object state)
        {
            Console.WriteLine("{0}: {1}", title, text);
            return null;
        }
    }

    public class GamerPrivileges
    {
        public bool AllowPurchaseContent { get; internal set; }
    }

    public abstract class Gamer
    {
        /// <summary>
        /// Nobody signs in here, so the collection is empty.
        /// </summary>
        public static SignedInGamerCollection SignedInGamers { get; } = new SignedInGamerCollection();

        public string Gamertag { get; internal set; }
    }

    public class SignedInGamer : Gamer
    {
        public PlayerIndex PlayerIndex { get; internal set; }
        public bool IsSignedInToLive { get; internal set; }
        public GamerPrivileges Privileges { get; } = new GamerPrivileges();
    }

    public class SignedInGamerCollection : IEnumerable<SignedInGamer>
    {
        private readonly List<SignedInGamer> gamers = new List<SignedInGamer>();

        /// <summary>
        /// The gamer signed in on that controller, or null.
        /// </summary>
        public SignedInGamer this[PlayerIndex index]
        {
            get { return gamers.Find(gamer => gamer.PlayerIndex == index); }
        }

        public IEnumerator<SignedInGamer> GetEnumerator()
        {
            return gamers.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
