/*
 * Publish opens a share page in the browser, and the Back button calls the inherited Window Back
 * handler.
 */
using UnityEngine;
using Holoville.HOTween;

public class PublishWindowControl : Window
{
    public tk2dUIItem PublishButton;
    public tk2dUIItem BackButtton;

    void Start()
    {
        PublishButton.OnClick += () =>
        {
            Debug.Log("Pub");
            Application.OpenURL("https://twitter.com/share?hashtags=SlenderManOrigins");
        };
        BackButtton.OnClick += Back;
    }
}
