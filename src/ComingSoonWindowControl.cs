/*
 * Wires the coming-soon window's buttons. Back saves player data and returns to Menu through the
 * loader scene, and Play opens a fixed store page in the browser.
 */
using UnityEngine;
using Holoville.HOTween;

public class ComingSoonWindowControl : Window
{
    public tk2dUIItem Back;
    public tk2dUIItem Play;

    void Start()
    {
        Back.OnClick += () =>
        {
            TemporaryInformation.SharedInformation.TargetLevelName = "Menu";
            PlayerInformation.SharedInformation.Save(true);
            Application.LoadLevel("LevelLoader");
        };

        Play.OnClick += () =>
        {
            Application.OpenURL("https://itunes.apple.com/app/id807443086");
        };
    }
}
