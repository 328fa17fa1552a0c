// Stand-in for XNA 4.0's Microsoft.Xna.Framework.GamerServices.Guide (trial and purchase part): a plain stand-in for the
// Xbox LIVE billing service that always answers "unpaid". IsTrialMode is true unless the caller itself sets
// SimulateTrialMode = false; ShowMarketplace buys nothing. ShowSignIn stands in for the sign-in panel and signs nobody in.
namespace Microsoft.Xna.Framework.GamerServices
{
    public static class Guide
    {
        public static bool SimulateTrialMode { get; set; } = true;

        public static bool IsTrialMode
        {
            get { return SimulateTrialMode; }
        }

        public static void ShowMarketplace(PlayerIndex player)
        {
        }

        public static void ShowSignIn(int paneCount, bool onlineOnly)
        {
        }
    }
}
