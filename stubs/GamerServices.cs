// Stand-in for XNA's gamer services (sign-in, the Guide and the marketplace), which only an Xbox
// 360 or Games for Windows LIVE provides. One local profile is signed in on PlayerIndex.One and may
// buy; the game is unpaid, so Guide.IsTrialMode answers trial. Only a test's own call changes that,
// through Guide.SimulateTrialMode, or signs profiles in and out through SignedInGamer.SignedInGamers.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Microsoft.Xna.Framework.GamerServices
{
    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game)
            : base(game)
        {
        }
    }

    public class GamerPrivileges
    {
        public bool AllowPurchaseContent { get; set; }
    }

    public class SignedInGamer
    {
        /// <summary>
        /// The gamers signed in now.
        /// </summary>
        public static List<SignedInGamer> SignedInGamers = new List<SignedInGamer>
        {
            new SignedInGamer { Gamertag = "Local Profile", PlayerIndex = PlayerIndex.One, Privileges = new GamerPrivileges { AllowPurchaseContent = true } }
        };

        public string Gamertag { get; set; }
        public PlayerIndex PlayerIndex { get; set; }
        public GamerPrivileges Privileges { get; set; }
    }

    public enum MessageBoxIcon { None, Error, Warning, Alert }

    public static class Guide
    {
        /// <summary>
        /// True: the game has not been bought. Only a test sets it otherwise.
        /// </summary>
        public static bool SimulateTrialMode = true;

        public static bool IsTrialMode
        {
            get { return SimulateTrialMode; }
        }

        /// <summary>
        /// No Guide overlay is ever shown here.
        /// </summary>
        public static bool IsVisible
        {
            get { return false; }
        }

        public static void ShowMarketplace(PlayerIndex player)
        {
            Console.WriteLine("Marketplace asked for by player " + player + "; nothing is bought here.");
        }

        public static IAsyncResult BeginShowMessageBox(PlayerIndex player, string title, string text, IEnumerable<string> buttons,
            int focusButton, MessageBoxIcon icon, AsyncCallback callback, object state)
        {
            Console.WriteLine("Message box for player " + player + ": " + title + ": " + text);
            IAsyncResult result = Task.FromResult<int?>(focusButton);
            if (callback != null)
                callback(result);
            return result;
        }
    }
}
