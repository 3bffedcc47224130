/*
 * Slides a child transform along one local axis toward the target set by the inherited pwmValue.
 * That value is read as 0 to 255, scaled to a number from 0 to 1, and mapped between minPosition
 * and maxPosition. The coroutine started in Start checks the inherited shouldReset flag each
 * frame; when the flag is set, it snaps back to minPosition and clears the target.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SolenoidPusher : OutputDevice
{
    public Transform childPusher;
    public Rigidbody2D mrb;
    public float minPosition = 0;
    public float maxPosition = 0.1f;
    public float currentPosition = 0;
    public float maxVelocity = 0.33333f;
    public float thrust = 1;
    public int movementAxis = 0;
    // Start is called before the first frame update
    void Start()
    {
        StartCoroutine(PositionTracker());        
    }

    IEnumerator PositionTracker()
    {
        Vector3 tempPos = Vector3.zero;
        while (true)
        {
            if (shouldReset)
            {
                currentPosition = 0;
                pwmValue = 0;
                tempPos = Vector3.zero;
                // A position of 0 maps to minPosition, and 1 maps to maxPosition, which is 0.1 by
                // default.
                tempPos[movementAxis] = minPosition + currentPosition * (maxPosition - minPosition);
                childPusher.localPosition = tempPos;

                shouldReset = false;
            }
            if (currentPosition != pwmUnit)
            {
                tempPos = Vector3.zero;
                // The step is capped at the remaining distance, so there is no overshoot; a
                // pwmValue of 128 gives a target of about 0.502, reached over roughly 1.5 seconds
                // from 0.
                float moveAmt = Mathf.Min(maxVelocity * Time.deltaTime, Mathf.Abs(currentPosition - pwmUnit));
                currentPosition += moveAmt * (currentPosition > pwmUnit ? -1 : 1);
                tempPos[movementAxis] = minPosition + currentPosition * (maxPosition - minPosition);
                childPusher.localPosition = tempPos;
            }
            yield return null;
        }
    }
}
