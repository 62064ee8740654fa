// Stand-in for the Google Play Games plug-in (GooglePlayGames.PlayGamesPlatform): activation only; sign-in is UnityEngine.Social's local user.
using UnityEngine;

namespace GooglePlayGames
{
    public class PlayGamesPlatform
    {
        public static void Activate() { Debug.Log("[GooglePlayGames] Activate: local sign-in stand-in"); }
    }
}
