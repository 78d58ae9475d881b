/*
 * Shows MainWindow at start, and on any frame where the "menu" interstitial is cached, shows it.
 */
using UnityEngine;


public class StartWindow : Window
{	
	public Window MainWindow;
	
	void Start()
	{		
		MainWindow.ShowWindow();
	}
	
	void Update()
	{
		if (Chartboost.CBBinding.hasCachedInterstitial("menu"))
		{
			Chartboost.CBBinding.showInterstitial("menu");
		}
	}
}
