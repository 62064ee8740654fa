/*
 * Spreads this object's particle system across the linked water body and scales its emission to
 * the water's width, once in Awake. The water field must be assigned before then.
 */
using UnityEngine;

public class AcidVaporBeh : MonoBehaviour
{
    bool initialised = false;

    ParticleSystem vapor;
    public Water2DTool.Water2D_Tool water;
    public float particleEmmisionMulti = 1f;

    private void Awake() {
        Initialise();
    }

    private void Initialise() {
        if ( !initialised ) {
            initialised = true;
            vapor = gameObject.GetComponent<ParticleSystem>();
            vapor.gameObject.transform.localScale = new Vector3( water.width, 0, 0 );
            // The emitter is lifted by half the water height from its parent's origin.
            vapor.gameObject.transform.localPosition = new Vector3( 0, water.height / 2, 0 );

            var emi = vapor.emission;
            // Emission follows the width: for example, width 6 with the default multiplier 1 gives
            // a constant rate of 6.
            emi.rate = new ParticleSystem.MinMaxCurve() {
                constantMax = water.width * particleEmmisionMulti
            };

            vapor.Play();
        }
    }
}
