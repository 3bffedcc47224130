/*
 * A device listening on one pin. SetPinState ignores other pins, latches rising or falling edge
 * flags when the value crosses the 127/128 threshold, and forwards each update to an optional
 * secondary handler. Subclasses consume the flags.
 */
using UnityEngine;

public delegate void PinStateDel(int incPin, int incPwmVal, bool isRisingEdge, bool isFallingEdge);

public class OutputDevice : MonoBehaviour
{
    public int pin = 4;
    public int pwmValue = 0;
    public float pwmUnit
    {
        get 
        {
            // Scales 0..255 to 0..1; for example, 255 gives 1.0.
            return pwmValue / 255.0f;
        }
    }

    public bool shouldReset = false;

    public PinStateDel secondaryPinStateFunction;



    public bool risingEdgeEvent = false;
    public bool fallingEdgeEvent = false;

    public void SetPinState(int incPin, int incPwmVal)
    {
        if (incPin != pin)
            return;

        // For example, going from 100 to 200 sets risingEdgeEvent. The flags stay set until a
        // subclass clears them, so the handler below may receive an edge latched by an earlier
        // call.
        if (pwmValue < 128 && incPwmVal >127)
        {
            risingEdgeEvent = true;
        }
        else if (pwmValue > 127 && incPwmVal < 128)
        {
            fallingEdgeEvent = true;
        }

        pwmValue = incPwmVal;

        if (secondaryPinStateFunction != null)
            secondaryPinStateFunction(incPin, incPwmVal, risingEdgeEvent, fallingEdgeEvent);
    }


    public void ResetPosition()
    {
        shouldReset = true;
        pwmValue = 0;
    }
}
