/*
 * Copies the transform position into x, y and z every frame. For moveable objects, a coroutine
 * loop moves the object in the x-z plane toward targets set through SetNewCoordinatedTarget or
 * SetNewFastTarget, each offset by minX and minY. Coordinated moves interpolate both axes together
 * over a time set by the larger gap. Fast moves time each axis from its own gap, so the shorter
 * axis arrives first and then holds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PositionTracker : MonoBehaviour
{
    public float x;
    public float y;
    public float z;

    public bool moveableObj = false;

    private bool shouldMoveCoordinated = false;
    /// <summary>
    /// The x component is world x and the y component is world z.
    /// </summary>
    private Vector2 nextPos;

    private bool shouldMoveFast = false;

    public float minX = 1.5f; //this is the x min from the corner of the table, not from our coordinate system
    public float minY = 1.5f; //this is the y min from the corner of the table, not from our coordinate system

    public Rigidbody mb;

    // Start is called before the first frame update
    IEnumerator Start()
    {
        //let everything else load first
        yield return null;

        // Only moveable objects run the loop; the others just report their position.
        if(moveableObj)
            StartCoroutine(MoveToTarget());

    }

    // Update is called once per frame
    void Update()
    {
        x = this.transform.position.x;
        y = this.transform.position.y;
        z = this.transform.position.z;
    }

    public void SetNewCoordinatedTarget(float targetX, float targetY)
    {
        // A call made during a coordinated move redirects it at once, because the lerp reads
        // nextPos every frame, but the move keeps the duration computed for the old target.
        this.nextPos = new Vector2(targetX + minX, targetY + minY);
        shouldMoveCoordinated = true;
    }

    public void SetNewFastTarget(float targetX, float targetY)
    {
        Debug.Log(targetX + ", " + targetY);
        this.nextPos = new Vector2(targetX + minX, targetY + minY);
        shouldMoveFast = true;
    }


    IEnumerator MoveToTarget()
    {
        while (true)
        {
            //taking one unit per second and cutting into fixed update speed
            // 1 * .002 / .009375 = speed in units/sec

            if(shouldMoveCoordinated)
            {
                Vector2 curPosition = new Vector2(this.transform.position.x, this.transform.position.z);

                float t = Time.time;

                // Duration is 0.002 / 0.009375, about 0.213 seconds per unit of the larger gap;
                // for example, a 3-unit gap takes 0.64 seconds.
                float increment = .002f * Mathf.Max(Mathf.Abs(curPosition.x - nextPos.x), Mathf.Abs(curPosition.y - nextPos.y)) / 0.009375f;

                // A zero gap gives zero duration, so this loop is skipped and the snap below still
                // lands on the target.
                while(Time.time - t < increment)
                {
                    Vector2 v = Vector2.Lerp(curPosition, nextPos, (Time.time - t) / increment);
                    this.transform.position = new Vector3(v.x, this.transform.position.y, v.y);

                    yield return null;
                }

                // This snap is needed because the last lerp frame stops short of the end point.
                this.transform.position = new Vector3(nextPos.x, this.transform.position.y, nextPos.y);
                shouldMoveCoordinated = false;
            }
            
            // Both flags are checked in the same pass, so a pending fast move starts right after a
            // coordinated one finishes.
            if (shouldMoveFast)
            {
                Vector2 curPosition = new Vector2(this.transform.position.x, this.transform.position.z);

                float t = Time.time;

                float incrementX = .002f * Mathf.Abs(curPosition.x - nextPos.x) / 0.009375f;
                // For example, gaps of 3 and 1 give 0.64 and about 0.213 seconds: z arrives first
                // and is held by the clamp below while x keeps moving.
                float incrementY = .002f * Mathf.Abs(curPosition.y - nextPos.y) / 0.009375f;

                while (Time.time - t < Mathf.Max(incrementX, incrementY))
                {
                    float x;
                    float z;
                    // A zero gap gives a zero increment and a NaN here, but the clamp below
                    // replaces it because the elapsed time is never negative.
                    x = curPosition.x + ((nextPos.x - curPosition.x) * (Time.time - t) / incrementX);
                    z = curPosition.y + ((nextPos.y - curPosition.y) * (Time.time - t) / incrementY);
                    if (Time.time - t >= incrementX) x = nextPos.x;
                    if (Time.time - t >= incrementY) z = nextPos.y;
                    this.transform.position = new Vector3 (x, this.transform.position.y, z);


                    yield return null;
                }

                // The final placement goes through the Rigidbody's MovePosition, which requires mb
                // to be assigned and takes effect on the next physics step.
                mb.MovePosition(new Vector3(nextPos.x, this.transform.position.y, nextPos.y));
                shouldMoveFast = false;
            }
            // Yields every pass, so an idle loop waits a frame instead of spinning.
            yield return null;
        }

    }
}
