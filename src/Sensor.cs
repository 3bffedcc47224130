/*
 * Holds one pin value: 255 when set high, 0 when set low.
 */
using UnityEngine;

public class Sensor : MonoBehaviour
{
    public int value;

    public void SetPinHigh()
    {
        value = 255;
    }

    public void SetPinLow()
    {
        value = 0;
    }
}
