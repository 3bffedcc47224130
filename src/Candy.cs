/*
 * Carries a candy's color and error flag. An OnMachineInit broadcast marks the candy to die, and
 * its next Update destroys it, so candies on screen are cleared when the machine initializes.
 */
using UnityEngine;

public class Candy : MonoBehaviour
{
    public int[] rgbValues;
    public bool isError = false;
    public bool shouldDie = false;
    public bool isChecked = false;

    // Start is called before the first frame update
    void Start()
    {
        Dispatcher.AddListener("OnMachineInit", KillMe);
    }

    private void KillMe()
    {
        Dispatcher.RemoveListener("OnMachineInit", KillMe);
        shouldDie = true;
    }

    private void OnDestroy()
    {
        // KillMe has already unsubscribed when shouldDie is set, so this branch only unsubscribes
        // candies destroyed some other way.
        if (!shouldDie)
            Dispatcher.RemoveListener("OnMachineInit", KillMe);
    }

    // Update is called once per frame
    void Update()
    {
        if(shouldDie)
            GameObject.Destroy(gameObject);
    }

    public void SetColor(Color32 aColor)
    {
        rgbValues = new int[3] { aColor.r, aColor.g, aColor.b };

        SpriteRenderer rend = gameObject.GetComponent<SpriteRenderer>();

        rend.color = aColor;
    }
}
