/*
 * Adds keyboard controls around the player: a toggle that swaps a set of objects on or off and can
 * turn gravity and collisions off, free movement on the input axes, a held zoom, a held
 * fast-forward, and step zooming. Movement and zoom use unscaled time, so they keep their speed at
 * any Time.timeScale.
 */
using UnityEngine;

public class InvisiblePlayerScript : MonoBehaviour
{
    public GameObject[] objects;
    public bool alsoToggleGravity = true;
    public bool alsoToggleCollision = true;
    public float moveSpeed = 4f;
    /// <summary>
    /// Multiplies moveSpeed while Left Shift is held; with defaults, 4 units per second becomes 20.
    /// </summary>
    public float shiftMulti = 5f;

    public float camZoomSize = 4f;
    public float camZoomSpeed = 1f;
    /// <summary>
    /// Orthographic size at Start, restored when Z is released.
    /// </summary>
    private float camStartSize;

    public float fastTimeScale = 5f;
    /// <summary>
    /// GameMan.GM.gameTimeScale read at Start; releasing M returns to this, not to whatever scale
    /// was active when M was pressed.
    /// </summary>
    private float origTimeScale;
    private bool visible = true;

    private Rigidbody2D rb;

    void Start()
    {
        rb = gameObject.GetComponent<Rigidbody2D>();

        camStartSize = Camera.main.orthographicSize;

        origTimeScale = GameMan.GM.gameTimeScale;
    }

    void Update()
    {
        //manual controller
        if (Input.GetButtonUp("ToggleVisible"))
        {
            for (int i = 0; i < objects.Length; i++)
            {
                // Uses the state before the flip, so the objects turn off when the player goes
                // invisible and back on when it reappears.
                objects[i].SetActive(!visible);
            }


            visible = !visible;

            HUDMan.HM.ToggleRadialEnergyBarAlpha();

            if (visible)
            {
                if (alsoToggleGravity)
                    PlayerBeh.PB.SetGravityScale(1f);
                if (alsoToggleCollision)
                    PlayerBeh.PB.SetCollisionEnabled(true);
            }
            else
            {
                if (alsoToggleGravity)
                    PlayerBeh.PB.SetGravityScale(0f);
                // Velocity is cleared so the player stops instead of drifting once gravity is off.
                rb.velocity = Vector2.zero;
                if (alsoToggleCollision)
                    PlayerBeh.PB.SetCollisionEnabled(false);
            }
        }



        if (Input.GetAxisRaw("Horizontal") != 0f || Input.GetAxisRaw("Vertical") != 0f)
        {
            if (Input.GetKey(KeyCode.LeftShift))
            {
                // Translate moves along the object's local axes.
                Vector3 trans = new Vector3(Input.GetAxisRaw("Horizontal") * moveSpeed * shiftMulti * Time.unscaledDeltaTime, Input.GetAxisRaw("Vertical") * moveSpeed * shiftMulti * Time.unscaledDeltaTime, 0f);
                transform.Translate(trans);
            }
            else
            {
                Vector3 trans = new Vector3(Input.GetAxisRaw("Horizontal") * moveSpeed * Time.unscaledDeltaTime, Input.GetAxisRaw("Vertical") * moveSpeed * Time.unscaledDeltaTime, 0f);
                transform.Translate(trans);
            }
        }

        if (Input.GetKeyDown(KeyCode.Z))
        {
            Camera.main.orthographicSize = camZoomSize;
        }
        if (Input.GetKeyUp(KeyCode.Z))
        {
            if (Camera.main.orthographicSize == camZoomSize)
                Camera.main.orthographicSize = camStartSize;
        }

        if (Input.GetKeyDown(KeyCode.M))
        {
            Time.timeScale = fastTimeScale;
        }
        if (Input.GetKeyUp(KeyCode.M))
        {
            Time.timeScale = origTimeScale;
        }


        if (Input.GetKey(KeyCode.I))
        {
            Camera.main.orthographicSize += camZoomSpeed * Time.unscaledDeltaTime;
        }

        // Skips a zoom-out step that would take the size to zero or below.
        if (Input.GetKey(KeyCode.O) && Camera.main.orthographicSize > camZoomSpeed * Time.unscaledDeltaTime)
        {
            Camera.main.orthographicSize -= camZoomSpeed * Time.unscaledDeltaTime;
        }
    }
}
