/*
 * Disposal bin for candies. A good candy at a normal bin is ignored. Every other candy is
 * destroyed, and OnQualityError is broadcast when the candy's error flag and the bin's flag
 * differ.
 */
using UnityEngine;

public class ErrorChecker : MonoBehaviour
{
    public bool isErrorDisposal = false;

    void OnTriggerEnter2D(Collider2D collision)
    {
        Candy c = collision.gameObject.GetComponent<Candy>();
        if (!c)
            return;

        if (!c.isError && !isErrorDisposal)
            return;

        // At least one flag is set here, so both set means a silent disposal, while exactly one
        // set is a misrouted candy.
        if (!(c.isError && isErrorDisposal))
        {
            Debug.Log("Error: Disposal error!!!! - Candy " + (c.isError ? "is" : "is not") + " an error, disposal is " + (isErrorDisposal ? "" : " not ") + "an error");
            Dispatcher.Broadcast("OnQualityError");
        }

        GameObject.Destroy(c.gameObject);

    }
}
