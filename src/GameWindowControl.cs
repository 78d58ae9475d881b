/*
 * Game-screen window that slides itself in at scene start, unpauses GameManager whenever it is
 * shown, and handles leaving to the menu.
 */
using UnityEngine;

public class GameWindowControl : Window
{
	public tk2dUIItem Back;
	
	public GameManager GM;
	
	void Start()
	{		
		StartCoroutine(DragWindow(_showedPos, 0.1f, 0.0f, true));
		Window._showedWindow = this;
		
		GM.Pause = false;
		
		Back.OnClick += () =>
		{
			TemporaryInformation.SharedInformation.TargetLevelName = "Menu";
			// The first round after loading increments before showing. With LastImageNumber 4,
			// this saves 3, so the next visit shows picture 4 again.
			PlayerInformation.SharedInformation.LastImageNumber -= 1;
			PlayerInformation.SharedInformation.Save(true);
			Application.LoadLevel("LevelLoader");
		};
	}
	
	public override void ShowWindow()
	{
		GM.Pause = false;
		if (_showedWindow != null)
		{
			_showedWindow.CloseWindow();
		}
		
		Debug.Log("Open " + gameObject.name);
		
		StartCoroutine(DragWindow(_showedPos, 0.5f, 0.5f, true));
		_showedWindow = this;			
		StartCoroutine("CheckBackButton");
	}
}
