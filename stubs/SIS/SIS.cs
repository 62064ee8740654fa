// Stand-in for the SIS billing and ads plug-in (Simple IAP System): answers unpaid, buys and restores nothing, shows no ad.
using System.Collections.Generic;
using UnityEngine;

namespace SIS
{
    public static class DBManager
    {
        static readonly HashSet<string> purchased = new HashSet<string>();

        public static bool isPurchased(string id) { return purchased.Contains(id); }

        // For tests only: nothing in the game, the host, settings or files calls this.
        public static void SetPurchased(string id, bool value) { if (value) purchased.Add(id); else purchased.Remove(id); }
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
