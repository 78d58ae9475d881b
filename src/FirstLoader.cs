/*
 * Runs in the startup scene. It picks the sprite resolution set from the screen size and loads a
 * language pack chosen from the system language. Once the pack reports loaded, it keeps the screen
 * awake, starts the background sequence and opens Menu.
 */
using UnityEngine;

public class FirstLoader : MonoBehaviour 
{
	void Awake()
	{
		// Получаем значение высоты в портретной ориентации
		float height = Screen.height;
		Debug.Log(Screen.orientation);
		
		// Height is used when the orientation is landscape or unknown, and width otherwise, so in
		// either known orientation the shorter side is measured.
		if (Screen.orientation == ScreenOrientation.LandscapeLeft || 
			Screen.orientation == ScreenOrientation.LandscapeRight || 
			Screen.orientation == ScreenOrientation.Landscape ||
			Screen.orientation == ScreenOrientation.Unknown)
		{
			height = Screen.height;
			Debug.Log("Landscape");
		}
		else
		{
			height = Screen.width;
			Debug.Log("Portrait");
		}

		// For example, a short side of 1536 gives "4x", 640 gives "2x" and 320 gives "1x".
		if (height >= 1080)
        {
            tk2dSystem.CurrentPlatform = "4x";
        }
        else if (height <= 480)
        {
            tk2dSystem.CurrentPlatform = "1x";
        }
        else
        {
            tk2dSystem.CurrentPlatform = "2x";
        }
	}

	void Start()
	{
		if (!LanguageManager.PackLoaded)
		{
			switch (Application.systemLanguage)
			{
				case SystemLanguage.Russian:
					LanguageManager.LoadLanguageFile(Language.Ru);
					break;
				case SystemLanguage.Ukrainian:
					LanguageManager.LoadLanguageFile(Language.Ukr);
					break;
				default:
					LanguageManager.LoadLanguageFile(Language.En);
					break;
			}
		}
		// The ad SDK is initialized here and the "menu" interstitial is cached before the menu
		// opens.
		Chartboost.CBBinding.init();
		Chartboost.CBBinding.cacheInterstitial("menu");
	}

	/// <summary>
	/// This polls every frame until the language pack finishes loading.
	/// </summary>
	void Update()
	{
		if (LanguageManager.PackLoaded)
		{
			Screen.sleepTimeout = SleepTimeout.NeverSleep;
			SoundManager.SharedManager.PlayBackgroundSequence("background");
            Application.LoadLevel("Menu");
		}
	}
}
