// Stand-in for the Internet Reachability Verifier plug-in: there is no network here, so it reports Offline and makes no network call.
using UnityEngine;

public class InternetReachabilityVerifier : MonoBehaviour
{
    public enum Status { Offline, NetVerified }

    static InternetReachabilityVerifier instance;

    // The one in the scene, or one created on demand.
    public static InternetReachabilityVerifier Instance
    {
        get
        {
            if (instance == null) instance = FindObjectOfType<InternetReachabilityVerifier>();
            if (instance == null) instance = new GameObject("InternetReachabilityVerifier").AddComponent<InternetReachabilityVerifier>();
            return instance;
        }
    }

    public Status status = Status.Offline;

    void Awake() { if (instance == null) instance = this; }
}
