/*
 * Empty MonoBehaviour whose Start and Update do nothing.
 */
using UnityEngine;

public class MoneyProfit : MonoBehaviour
{
	void Start ()
	{
		
	}
	
	void Update ()
	{
		
	}
}
