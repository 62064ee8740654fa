/*
 * Holds effect prefabs assigned in the inspector and exposes the first instance as the static PM.
 * Initialise may run from Awake or earlier from another manager, and the initialised flag stops
 * Awake from repeating it. DestroyChildren removes every child object under this one.
 */
using UnityEngine;

public class ParticleMan : MonoBehaviour {

    public static ParticleMan PM;

	// Prefabs to instantiate
    // not leveling specific
    public GameObject hit;
    public GameObject energyPickup;
    public GameObject mineExplosion;
    public GameObject missileLauncherFireExplosion;
    public GameObject missileExplosion;
    public GameObject playerExplosion;
    public GameObject electrocutedEffect;
    public GameObject burntEffect;
    public GameObject burntSmokeEffect;
    public GameObject acidVapour;
    public GameObject bloodSplatter;

    public GameObject cameraDestElecEffect;

    private bool initialised = false;
	
    void Awake()
    {
        if(!initialised)
        {
            Initialise();
        }
    }

	// Use this for initialization
	public void Initialise ()
    {
        // Only the first instance claims PM; later instances stay alive but are not registered.
        if (PM == null)
        {
            PM = this;
        }
        initialised = true;
    }

    public void DestroyChildren()
    {
        System.Collections.Generic.List<GameObject> children = new System.Collections.Generic.List<GameObject>();
        foreach (Transform child in transform)
        {
            children.Add(child.gameObject);
        }
        children.ForEach(child => Destroy(child));
    }
}
