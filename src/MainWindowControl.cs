/*
 * Wires the main menu buttons. Shop and Publish open their windows, Play sets Game as the target
 * and goes through the loader scene, and App opens a fixed store page. Both window fields must be
 * assigned before Start runs.
 */
using Holoville.HOTween;
using UnityEngine;

public class MainWindowControl : Window
{
    public tk2dUIItem PlayButton;
    public tk2dUIItem ShopButton;
    public tk2dUIItem PublishButton;
    public tk2dUIItem App;

    public Window ShopWindow;
    public Window PublishWindow;

    void Start()
    {
        ShopButton.OnClick += ShopWindow.ShowWindow;
        PublishButton.OnClick += PublishWindow.ShowWindow;
        PlayButton.OnClick += () =>
        {
            TemporaryInformation.SharedInformation.TargetLevelName = "Game";
            Application.LoadLevel("LevelLoader");
        };

        App.OnClick += () =>
        {
            Application.OpenURL("https://itunes.apple.com/app/id807443086");
        };
    }
}
