/*
 * Each frame copies the player's current money into this object's text mesh.
 */
using UnityEngine;

public class MoneyCount : MonoBehaviour 
{
    void Update()
    {
        this.GetComponent<tk2dTextMesh>().text = PlayerInformation.SharedInformation.Money.ToString();
    }
}
