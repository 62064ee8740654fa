using UnityEngine;

//Bounces the player and pickables off this collider while enabled
public class BasicBounceBeh : MonoBehaviour
{
    public float bounciness = 0.2f;

    void OnCollisionEnter2D(Collision2D col)
    {
        //collision messages also reach disabled behaviours
        if (!enabled || col.contacts.Length == 0)
        {
            return;
        }

        Vector2 normal = col.contacts[0].normal;

        if (col.collider.gameObject.tag == "Player")
        {
            PlayerBeh.PB.Bounce(normal, bounciness);
        }
        else if (col.collider.gameObject.tag == "Pickable")
        {
            PickableBeh p = col.gameObject.GetComponent<PickableBeh>();
            if (p != null)
            {
                p.Bounce(normal, bounciness);
            }
        }
    }
}
