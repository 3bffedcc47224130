/*
 * Each frame maps the Vertical axis from -1..1 to x 0..14 and the Horizontal axis to z 0..29, with
 * y fixed at 0.
 */
using UnityEngine;

public class JoystickFollower : MonoBehaviour
{
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        float x = (Input.GetAxis("Vertical") +1 ) * 28/2 /2;
        float z = (Input.GetAxis("Horizontal") + 1) * 29 /2;
        gameObject.transform.position = new Vector3(x, 0, z);
    }
}
