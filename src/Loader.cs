/*
 * Caches the interstitial for the target scene ("menu" for Menu, "gp" otherwise), then loads the
 * scene named in TemporaryInformation.
 */
using UnityEngine;

public class Loader : MonoBehaviour 
{
	void Update()
	{
		if (TemporaryInformation.SharedInformation.TargetLevelName.Equals("Menu"))
		{
			Chartboost.CBBinding.cacheInterstitial("menu");
		}
		else
		{
			Chartboost.CBBinding.cacheInterstitial("gp");
		}

		Application.LoadLevel(TemporaryInformation.SharedInformation.TargetLevelName);
	}
}
