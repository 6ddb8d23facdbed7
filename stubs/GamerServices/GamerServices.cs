// Stand-in for XNA's Xbox-only Microsoft.Xna.Framework.GamerServices (Xbox LIVE sign-in and
// marketplace), which MonoGame lacks. Not a rebuild: one gamer is always signed in, the game is
// always unpaid (trial) and the marketplace completes no purchase. Only a test may set IsTrialMode.
namespace Microsoft.Xna.Framework.GamerServices
{
    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game)
            : base(game)
        {
        }
    }

    public static class Guide
    {
        public static bool IsTrialMode { get; internal set; } = true;

        public static bool IsVisible
        {
            get { return false; }
        }

        public static void ShowSignIn(int paneCount, bool onlineOnly)
        {
        }

        public static void ShowMarketplace(PlayerIndex player)
        {
        }
    }

    public class GamerPrivileges
    {
        public bool AllowPurchaseContent
        {
            get { return true; }
        }
    }

    public class SignedInGamerCollection
    {
        SignedInGamer gamer = new SignedInGamer();

        public SignedInGamer this[PlayerIndex index]
        {
            get { return gamer; }
        }
    }

    public abstract class Gamer
    {
        public static SignedInGamerCollection SignedInGamers { get; } = new SignedInGamerCollection();
    }

    public class SignedInGamer : Gamer
    {
        public bool IsSignedInToLive
        {
            get { return true; }
        }

        public GamerPrivileges Privileges { get; } = new GamerPrivileges();
    }
}
