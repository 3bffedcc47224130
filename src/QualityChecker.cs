/*
 * Drives a status light. OnQualityError turns on blinking between okLight and errorLight, and
 * OnMachineInit stops it. A coroutine started in Start sets the color every frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class QualityChecker : MonoBehaviour
{
    public SpriteRenderer qcLight;
    public Color32 okLight;
    public Color32 errorLight;

    public const string kOnQualityError = "OnQualityError";
    bool shouldBlinkError = false;

    // Start is called before the first frame update
    void Start()
    {
        Dispatcher.AddListener("OnMachineInit", ResetErrors);
        Dispatcher.AddListener(kOnQualityError, ErrorUpdate);

        // Starts in the ok state whether or not any broadcast has arrived.
        ResetErrors();
        StartCoroutine(BlinkLight());

    }

    void ErrorUpdate()
    {
        Debug.Log("Error detected!");
        shouldBlinkError = true;
    }

    void ResetErrors()
    {
        Debug.Log("Error Cleared");
        shouldBlinkError = false;
    }

    IEnumerator BlinkLight()
    {
        while(true)
        {
            // PingPong(Time.time, 1) rises from 0 to 1 and falls back over two seconds, so one
            // full blink takes two seconds.
            if(shouldBlinkError)
                qcLight.color = Color.Lerp(okLight, errorLight, Mathf.PingPong(Time.time, 1));
            else
                qcLight.color = okLight;
            yield return null;
        }
    }
    

}
