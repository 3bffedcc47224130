/*
 * Counts candies of one target color that reach this trigger. Start copies the target from the
 * generator's palette at candyIndex. Each candy is checked once: it is counted if its RGB matches
 * exactly, otherwise the count jumps to 100, and then it is destroyed. OrderChecker compares
 * correctCount with its order and then calls ResetCount.
 */
using UnityEngine;

public class CandyChecker : MonoBehaviour
{
    public CandyGenerator cGen;
    public int candyIndex = 0;
    public int[] targetColor;
    public int correctCount = 0;

    // Start is called before the first frame update
    void Start()
    {
        // candyIndex must be inside cGen.potentialColors, or this read throws.
        Color32 c = cGen.potentialColors[candyIndex];
        targetColor = new int[3] { c.r, c.g, c.b };
    }

    private void CheckCandy(Collider2D collision)
    {

        Candy c = collision.gameObject.GetComponent<Candy>();
        // Enter, stay and exit all arrive here. isChecked keeps a candy from being counted twice
        // before Destroy takes effect at the end of the frame.
        if (!c || c.isChecked)
            return;
        c.isChecked = true;

        if (c.rgbValues[0] == targetColor[0]
            && c.rgbValues[1] == targetColor[1]
            && c.rgbValues[2] == targetColor[2])
        {
            correctCount++;
            Debug.Log("Correct candy added to position " 
                + candyIndex + ", current count ("+correctCount+")");
        }
        else
        {
            correctCount = 100;
            Debug.Log("Error: INCORRECT candy added to position "
                + candyIndex + ", candy colors "
                + c.rgbValues[0] + ", " + c.rgbValues[1] + ", " + c.rgbValues[2]
                +" VS "
                + targetColor[0] + ", " + targetColor[1] + ", " + targetColor[2]);
        }        

        GameObject.Destroy(c.gameObject);
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        CheckCandy(collision);
    }

    private void OnTriggerStay2D(Collider2D collision)
    {
        CheckCandy(collision);
    }

    private void OnTriggerExit2D(Collider2D collision)
    {
        CheckCandy(collision);
    }

    public void ResetCount()
    {
        correctCount = 0;
    }
}
