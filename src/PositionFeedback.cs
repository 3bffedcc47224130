/*
 * Shows each servo's angle, its currentPosition plus 90, in boxes stacked along the bottom of the
 * screen.
 */
using UnityEngine;

public class PositionFeedback : MonoBehaviour
{
    public ServoMover[] armObjects;
    public int textHeight = 25;

    void OnGUI()
    {
        for (int i = 0; i < armObjects.Length; i++)
        {
            // With 3 arms and textHeight 25, the rows sit at screen height minus 75, 50 and 25.
            Rect r = new Rect(0, Screen.height - armObjects.Length * textHeight + i * textHeight, 150, textHeight);
            GUI.Box(r, "Servo " + i + " angle = " + (armObjects[i].currentPosition + 90));
        }

    }
}
