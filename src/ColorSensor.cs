using UnityEngine;

public class ColorSensor : MonoBehaviour
{
    public Sensor[] rgbSensors;

    private Candy collidingCandy;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        if (collidingCandy)
        {
            for (int i = 0; i < 3; i++)
            {
                this.rgbSensors[i].value = collidingCandy.rgbValues[i];
            }
        }
        else
        {
            for (int i = 0; i < 3; i++)
            {
                this.rgbSensors[i].value = 0;
            }
        }
    }

    // if we either enter or leave a candy zone, udpate our new value
    private void OnTriggerEnter2D(Collider2D collision)
    {
        Candy c = collision.gameObject.GetComponent<Candy>();
        if(c)
            collidingCandy = c;
    }

    private void OnTriggerExit2D(Collider2D collision)
    {
        if (collision.gameObject.GetComponent<Candy>() == collidingCandy)
            collidingCandy = null;
    }
}
