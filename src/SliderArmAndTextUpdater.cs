/*
 * Connects a UI slider and a text label to a ServoMover. In normal mode, each update sends the
 * slider value (shifted by 90, and optionally inverted) to the servo and shows the value as volts.
 * In tracker mode, Update refreshes the label every frame with the servo's current position.
 */
using UnityEngine;
using UnityEngine.UI;

public class SliderArmAndTextUpdater : MonoBehaviour
{
    public Text targetText;
    public Slider mainSlider;
    public bool invertVoltageRange = false;
    string originalText;
    public ServoMover myServo;
    public bool isPositionTracker = false;
    // Start is called before the first frame update
    void Start()
    {
        originalText = targetText.text;
        UpdateSliderText();
        // Sends the slider value minus 90, inverted as in UpdateSliderText, in tracker mode too.
        myServo.SetPosition((invertVoltageRange ? 180 - mainSlider.value : mainSlider.value) - 90);
    }

    // Update is called once per frame
    void Update()
    {
        if (isPositionTracker)
            UpdateSliderText();
    }

    public void UpdateSliderText()
    {
        if (!isPositionTracker)
        {
            float val = mainSlider.value;
            if (invertVoltageRange)
                val = 180 - val;
            myServo.SetPosition(val - 90);
            // The volts shown use the uninverted slider value, mapping 0 to 180 onto 0 to 5; for
            // example, 90 shows 2.5.
            targetText.text = originalText + (mainSlider.value/180*5).ToString() + " Volts";
        }
        else
        {
            targetText.text = originalText + mainSlider.value.ToString();
            // Overwrites the previous assignment, so the label shows the servo's currentPosition.
            targetText.text = originalText + myServo.currentPosition.ToString();
        }
    }
}
