/*
 * Keeps a UI element over a world object. On each LateUpdate, or only the first one when
 * updateOnce is set, it projects the target's position through the main camera into viewport space
 * and scales it to canvas units. When targetPlayer is set, Awake replaces the target with the
 * object tagged Player.
 */
using UnityEngine;

public class HudElementPositioningBeh : MonoBehaviour {

    public Canvas canvas;
    public RectTransform pingTrans;
    public GameObject targetObject;

    public bool updateOnce;
    public bool targetPlayer;

    private bool updated;

    void Awake () {
        if (targetPlayer) {
            targetObject = GameObject.FindGameObjectWithTag ("Player");
        }
    }

    void LateUpdate () {
        if (!updateOnce || !updated) {
            updated = true;
            CalculateHudElementPosition ();
        }
    }

    void CalculateHudElementPosition () {
        if (targetObject != null) {

            RectTransform CanvasRect= canvas.GetComponent<RectTransform> ();

            Vector3 targetPos = targetObject.transform.position;
            Vector2 ViewportPosition=Camera.main.WorldToViewportPoint (targetPos);
            // Viewport coordinates run from 0 to 1. Scaling by the canvas size and subtracting
            // half of it gives an offset from the canvas centre; for example, viewport (0.75, 0.5)
            // on an 800x600 canvas gives (200, 0).
            Vector2 targetIconPosition = new Vector2 (
                                             ((ViewportPosition.x*CanvasRect.sizeDelta.x)-(CanvasRect.sizeDelta.x*0.5f))
                , ((ViewportPosition.y*CanvasRect.sizeDelta.y)-(CanvasRect.sizeDelta.y*0.5f)));

            pingTrans.anchoredPosition = targetIconPosition;
        }
    }
}
