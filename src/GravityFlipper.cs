/*
 * Makes each candy entering the trigger fall upward by setting its Rigidbody2D gravityScale to -1.
 */
using UnityEngine;

public class GravityFlipper : MonoBehaviour
{

    void OnTriggerEnter2D(Collider2D collision)
    {
        Candy c = collision.gameObject.GetComponent<Candy>();
        if (c)
        {
            //inverse the gravity
            Rigidbody2D rb2D = c.GetComponent<Rigidbody2D>();
            rb2D.gravityScale = -1;
        }
    }
}
