using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class OrderChecker : OutputDevice
{
    public bool processingNewOrder = true;
    public float moveSpeed = 3; // for lerping
    public float orderMagnitude = 1; // the base number of orders

    public int[] currentOrder;
    public CandyChecker[] colorCheckers;

    public Vector3 screenLeft;
    public Vector3 loadingPosition;
    public Vector3 screenRight;
    public Vector3 lerpInitialPos;
    public Vector3 lerpFinalPos;

    public int ranDelegate = 0;

    Sensor positionSwitch;

    bool startCompleteOrderRoutine = false;

    // Start is called before the first frame update
    IEnumerator Start()
    {
        //let everything else load first
        yield return null;

        secondaryPinStateFunction = ocAdditionalPinStateFunc;

        positionSwitch = this.GetComponent<Sensor>();
        positionSwitch.SetPinLow();

    }

    // Update is called once per frame
    void Update()
    {
        if (shouldReset)
        {
            Debug.Log("Reseting output device on pin " + pin);
            StopAllCoroutines();
            shouldReset = false;
            positionSwitch.SetPinLow();
            StartCoroutine(CreateAndMoveOrder());
        }

        if (startCompleteOrderRoutine)
        {
            Debug.Log("Order completed by rising edge on pin " + pin);
            StartCoroutine(CompleteOrder());
            startCompleteOrderRoutine = false;
        }
        
    }


    private void ocAdditionalPinStateFunc(int incPin, int incPwmVal, bool isRisingEdge, bool isFallingEdge)
    {
        if (incPin != pin)
            return;

        if (risingEdgeEvent)
        {
            risingEdgeEvent = false; // consume this event

            //If we're getting a rising edge and we are not processing a new order,
            // then we're trying to complete an order
            if (!processingNewOrder)
            {
                processingNewOrder = true;
                ranDelegate++;
                positionSwitch.SetPinLow();
                startCompleteOrderRoutine = true;
            }
        }
    }

    IEnumerator CompleteOrder()
    {
        

        lerpInitialPos = loadingPosition;
        lerpFinalPos = screenRight;
        yield return MovePositions();

        //send the order off and check it against the candies
        for (int i = 0; i < colorCheckers.Length; i++)
        {
            if (colorCheckers[i].correctCount != currentOrder[i])
            {
                Debug.Log("Error: Current Count for color " + i + " is " + colorCheckers[i].correctCount + " but it should be " + currentOrder[i]);
                Dispatcher.Broadcast("OnQualityError");
            }
        }

        foreach (CandyChecker cc in colorCheckers)
            cc.ResetCount();

        //once we complete the order, put out a new one
        yield return CreateAndMoveOrder();
    }

    IEnumerator CreateAndMoveOrder()
    {
        processingNewOrder = true;

        this.transform.position = screenLeft;
        lerpInitialPos = screenLeft;
        lerpFinalPos = loadingPosition;

        currentOrder = GenerateOrder();
        yield return MovePositions();

        processingNewOrder = false;
        positionSwitch.SetPinHigh();
    }

    IEnumerator MovePositions()
    {
        //kill this the whole time
        positionSwitch.SetPinLow();

        //do our lerp until the order is in position
        bool moveOrder = true;
        while (moveOrder)
        {
            yield return null;
            float moveAmt = moveSpeed * Time.deltaTime;
            if (moveAmt > (lerpFinalPos - this.transform.position).magnitude)
            {
                moveOrder = false;
                moveAmt = (lerpFinalPos - this.transform.position).magnitude;
            }
            this.transform.Translate((lerpFinalPos - lerpInitialPos).normalized * moveAmt);
        }
    }

    int[] GenerateOrder()
    {
        int[] newOrder = new int[colorCheckers.Length];
        for (int i = 0; i < colorCheckers.Length; i++)
        {
            newOrder[i] = (int)(Random.value * orderMagnitude) + 1;
        }

        Debug.Log("Generated new order: " + string.Join(",", newOrder));
        return newOrder;
    }

    

}
