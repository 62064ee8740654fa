/*
 * Sizes a bubble particle system to a Water2D_Tool body once, on Awake. The emitter spans the full
 * width and half the height, shifted down a quarter height. Lifetime is height × lifeTimeMulti and
 * the rate is height × width × particleEmmisionMulti, so water 4 wide and 2 high emits 16.
 */
using UnityEngine;

public class BubblesBeh : MonoBehaviour 
{
    public Water2DTool.Water2D_Tool water;
    ParticleSystem bubbles;
    bool initialised = false;

    public float lifeTimeMulti = 0.5f;
    public float particleEmmisionMulti = 2;

    void Awake()
    {
        Initialise();
    }

    private void Initialise()
    {
        if(!initialised)
        {
            initialised = true;
            bubbles = gameObject.GetComponent<ParticleSystem>();
            Vector2 scale = new Vector2(water.width, water.height / 2);
            bubbles.gameObject.transform.localScale = scale;
            bubbles.gameObject.transform.localPosition = new Vector3(0,-(water.height / 4), 0);
            bubbles.startLifetime = (water.height * lifeTimeMulti);
            var em = bubbles.emission;
            em.rate = new ParticleSystem.MinMaxCurve { constantMax = water.height * water.width * particleEmmisionMulti };
        }
    }
}
