/*
 * Spawns a candy on each rising edge of its pin with a random palette color. With probability
 * errorRate the color becomes errorColor instead and the candy is flagged as an error.
 */
using UnityEngine;

public class CandyGenerator : OutputDevice
{
    public float errorRate = 0.05f;
    public Color32[] potentialColors;
    public Color32 errorColor;
    public GameObject candyPrefab;
       
    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        if (risingEdgeEvent)
        {
            DispenseCandy();
            // Clearing the latched edge here makes one edge yield exactly one candy.
            risingEdgeEvent = false;
        }
    }

    private void DispenseCandy()
    {
        GameObject go = Instantiate(candyPrefab, this.transform.position, this.transform.rotation);
        Candy c = go.GetComponent<Candy>();

        // The int overload of Random.Range excludes its upper bound, so every palette index can be
        // picked.
        Color32 curColor = potentialColors[Random.Range(0, potentialColors.Length)];

        // With the default 0.05, about one candy in twenty is an error.
        if (Random.value < errorRate)
        {
            curColor = errorColor;
            c.isError = true;
        }


        c.SetColor(curColor);

        Debug.Log("Dispensing candy with color " + curColor);
    }
}
