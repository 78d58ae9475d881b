/*
 * Drives start-up and the main menu through the game's host. Game.Start picks an asset scale from
 * the screen's short side and a language pack from the system language, then loads level 1, the
 * menu. The tests read the results back from tk2dSystem.CurrentPlatform, the text in Output,
 * Host.loadedLevel and which windows are Shown. They lean on inherited helpers: StartToMenu and
 * PlayToPicture to get into place, Click to press buttons, and WaitFor to poll until a condition
 * holds.
 */
using UnityEngine;
using Xunit;

public class MenuTests : GameTest
{
    [Fact]
    public void StartUpChoosesScaleAndPackThenLoadsTheMenu()
    {
        Application.systemLanguage = SystemLanguage.Ukrainian;
        Game.Start();
        Assert.Equal("2x", tk2dSystem.CurrentPlatform);
        // The menu loads only after start-up has run for a while, so the test polls for level 1
        // instead of checking it at once.
        Assert.True(WaitFor(() => Host.loadedLevel == 1));
        Assert.Contains("Language pack Ukr loaded", Output.ToString());
        Assert.Contains("[ads] ad service started", Output.ToString());
        Assert.Equal(SleepTimeout.NeverSleep, Screen.sleepTimeout);
        Assert.True(SoundManager.SharedManager.GetComponent<AudioSource>().isPlaying);
    }

    /// <summary>
    /// The short side sets the scale whatever the orientation. 1536 and 1080 give 4x, 640 gives 2x,
    /// and 320 and 480 give 1x, so the 4x step lies above 640 and the 2x step above 480.
    /// </summary>
    [Theory]
    [InlineData(1536, 2048, ScreenOrientation.Portrait, "4x")]
    [InlineData(2048, 1080, ScreenOrientation.LandscapeLeft, "4x")]
    [InlineData(1136, 640, ScreenOrientation.LandscapeRight, "2x")]
    [InlineData(320, 480, ScreenOrientation.Portrait, "1x")]
    [InlineData(800, 480, ScreenOrientation.Unknown, "1x")]
    public void AssetScaleFollowsTheShortSide(int width, int height, ScreenOrientation orientation, string scale)
    {
        Screen.width = width;
        Screen.height = height;
        Screen.orientation = orientation;
        Game.Start();
        Assert.Equal(scale, tk2dSystem.CurrentPlatform);
    }

    [Theory]
    [InlineData(SystemLanguage.Russian, "Ru")]
    [InlineData(SystemLanguage.Spanish, "En")]
    public void LanguagePackFollowsTheSystemLanguage(SystemLanguage language, string pack)
    {
        Application.systemLanguage = language;
        Game.Start();
        // The pack's log line appears only after a short run, not inside Game.Start.
        Host.RunFor(0.05f);
        Assert.Contains("Language pack " + pack + " loaded", Output.ToString());
    }

    [Fact]
    public void MenuShowsTheAdAndCoinsAndAppOpensTheStorePage()
    {
        StartToMenu();
        Assert.True(Shown("MainWindow"));
        Assert.Contains("[ads] interstitial shown at menu", Output.ToString());
        Player.Money = 12;
        // The Coins label picks up a change to Money after a short run, not at the moment Money is
        // set.
        Host.RunFor(0.05f);
        Assert.Equal("12", Find<tk2dTextMesh>("Coins").text);
        Click("App");
        // Clicking App only logs a browser open of the game's store page.
        Assert.Contains("[browser] opens https://itunes.apple.com/app/id807443086", Output.ToString());
    }

    [Fact]
    public void PlayGoesThroughTheLevelLoaderToTheGame()
    {
        StartToMenu();
        Click("Play");
        // One short frame is enough to reach level 2. That level holds the target name "Game" in
        // TemporaryInformation and then goes on to level 3.
        Host.Frame(0.02f);
        Assert.Equal(2, Host.loadedLevel);
        Assert.Equal("Game", TemporaryInformation.SharedInformation.TargetLevelName);
        Assert.True(WaitFor(() => Host.loadedLevel == 3));
        // Reaching the game leaves an interstitial cached for the "gp" location.
        Assert.True(Chartboost.CBBinding.hasCachedInterstitial("gp"));
    }

    [Fact]
    public void PublishOpensTheShareLinkAndBackReturns()
    {
        StartToMenu();
        Click("Publish");
        Click("Share");
        Assert.Contains("[browser] opens https://twitter.com/share", Output.ToString());
        Click("Back");
        Assert.True(WaitFor(() => Shown("MainWindow") && !Shown("PublishWindow")));
    }

    [Fact]
    public void EscapeAndBackReturnThroughTheWindowsAndTheSamePictureComesAgain()
    {
        StartToMenu();
        Click("Shop");
        Assert.True(WaitFor(() => Shown("ShopWindow") && !Shown("MainWindow")));
        Host.PressKey(KeyCode.Escape);
        Assert.True(WaitFor(() => Shown("MainWindow") && !Shown("ShopWindow")));

        PlayToPicture();
        var picture = Picture();
        Click("Back");
        Assert.True(WaitFor(() => Host.loadedLevel == 1));
        Host.RunFor(1.1f);
        PlayToPicture();
        // Going back to the menu and playing again shows the same picture, so leaving a round does
        // not move progress on.
        Assert.Equal(picture, Picture());
    }
}
