/*
 * Turns a servo's target, a number from 0 to 1, into a rotation about one local axis. The
 * transform moves toward the target at a limited rate each frame. SetPosition and ResetPosition
 * only store values; the coroutine started in Start applies them, so callers on other threads
 * never touch the transform.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ServoMover : MonoBehaviour
{
    public void ResetPosition()
    {
        shouldReset = true;
    }

    public void SetPosition(float zeroToOnePosition)
    {
        // The value is not clamped, so 1.5 gives an angle beyond maxAngle.
        nextPosition = zeroToOnePosition;
    }
    public float minAngle = 0;
    public float maxAngle = 90;
    public float currentPosition = 0.5f;
    float nextPosition = 0.5f;
    public float moveSpeed = 0.333f;
    public float dir = 1;
    /// <summary>
    /// Index into a Vector3: 0 is x, 1 is y and 2 is z.
    /// </summary>
    public int axis = 2;
    bool shouldReset = false;
    // Start is called before the first frame update
    void Start()
    {
        StartCoroutine(MovePosition());        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
    IEnumerator MovePosition()
    {
        Vector3 tempRot = Vector3.zero;
        while (true)
        {
            // A reset snaps straight to the middle position without moving gradually, and it
            // cancels any pending target.
            if (shouldReset)
            {
                currentPosition = 0.5f;
                nextPosition = currentPosition;
                tempRot = Vector3.zero;
                tempRot[axis] = GetAngle(currentPosition);
                transform.localEulerAngles = tempRot;

                shouldReset = false;
            }

            if (currentPosition != nextPosition)
            {
                // The other two axes are zeroed each frame, so only this servo's axis keeps a
                // rotation.
                tempRot = Vector3.zero;
                // The step is capped at the remaining distance, so the position never overshoots;
                // with moveSpeed 0.333, a full sweep from 0 to 1 takes about 3 seconds.
                float moveAmt = Mathf.Min(moveSpeed * Time.deltaTime, Mathf.Abs(currentPosition - nextPosition));
                currentPosition += moveAmt * (currentPosition > nextPosition ? -1 : 1);
                tempRot[axis] = GetAngle(currentPosition);
                transform.localEulerAngles = tempRot;
            }
            yield return null;
        }
    }

    private float GetAngle(float pos)
    {
        // Maps position linearly: with a range of 0 to 90, a position of 0.5 gives 45 degrees.
        return minAngle + (maxAngle - minAngle)*pos;
    }
}
