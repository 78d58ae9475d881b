/*
 * Makes this object's text mesh flash between white and red forever.
 */
using UnityEngine;
using System.Collections;

public class Blink : MonoBehaviour
{
    void Start()
    {
        this.StartCoroutine("BlinkNow");
    }

    IEnumerator BlinkNow()
    {
        while (true)
        {
            // Dividing a random 0–10 by 10 holds each color for between 0 and 1 second.
            yield return new WaitForSeconds(Random.Range(0f, 10f) / 10f);
            this.GetComponent<tk2dTextMesh>().color = new Color(1, 1, 1, 1);

            yield return new WaitForSeconds(Random.Range(0f, 10f) / 10f);
            this.GetComponent<tk2dTextMesh>().color = new Color(1, 0, 0, 1);
        }
    }
}
