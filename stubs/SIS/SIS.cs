// Stand-in for the SIS billing and ads plug-in (Simple IAP System): answers unpaid, buys and restores nothing, shows no ad.
using UnityEngine;

namespace SIS
{
    public static class DBManager
    {
        // Nothing is ever bought here.
        public static bool isPurchased(string id) { return false; }
    }

    public class IAPManager
    {
        static readonly IAPManager instance = new IAPManager();

        public static IAPManager GetInstance() { return instance; }
        public static void PurchaseProduct(string id) { Debug.Log("[SIS] purchase of " + id + ": not available (billing stand-in)"); }
        public static void RestoreTransactions() { Debug.Log("[SIS] restore transactions: not available (billing stand-in)"); }
        public void CheckShowDeathAd() { }
        public void CheckShowInterstitialAd() { }
    }
}
