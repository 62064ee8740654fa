// Stand-in for UnityEngine.Social and UnityEngine.SocialPlatforms (Unity engine): a local user; reported achievements and scores are kept and printed.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        bool authenticated { get; }
        string userName { get; }
        void Authenticate(Action<bool> callback);
    }

    public interface IAchievement
    {
        string id { get; set; }
        double percentCompleted { get; set; }
        void ReportProgress(Action<bool> callback);
    }

    class LocalUser : ILocalUser
    {
        public bool authenticated { get; private set; }
        public string userName => "LocalPlayer";
        public void Authenticate(Action<bool> callback)
        {
            authenticated = true;
            Debug.Log("[Social] signed in as " + userName);
            callback?.Invoke(true);
        }
    }

    class Achievement : IAchievement
    {
        public string id { get; set; }
        public double percentCompleted { get; set; }
        public void ReportProgress(Action<bool> callback) { Social.ReportProgress(id, percentCompleted, callback); }
    }
}

namespace UnityEngine
{
    public static class Social
    {
        public static readonly Dictionary<string, double> ReportedAchievements = new Dictionary<string, double>();
        public static readonly List<KeyValuePair<string, long>> ReportedScores = new List<KeyValuePair<string, long>>();

        public static ILocalUser localUser { get; } = new LocalUser();

        public static IAchievement CreateAchievement() { return new Achievement(); }

        public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            // Every report succeeds at once and reaches no platform service, unlike Unity, where
            // Social hands it to the active social platform. A later report for the same id
            // replaces the earlier progress.
            ReportedAchievements[achievementID] = progress;
            Debug.Log("[Social] achievement " + achievementID + " " + progress.ToString(CultureInfo.InvariantCulture));
            callback?.Invoke(true);
        }

        public static void ReportScore(long score, string board, Action<bool> callback)
        {
            ReportedScores.Add(new KeyValuePair<string, long>(board, score));
            Debug.Log("[Social] score " + board + " " + score.ToString(CultureInfo.InvariantCulture));
            callback?.Invoke(true);
        }
    }
}
