/*
 * Plays rounds in the game scene through GameManager and its image manager. The tests check the
 * order of the pictures, what Find, Fail, Help and Skip cost or pay in Player.Money, the saved
 * picture number and its resume, and the blinking no-connection message. Pictures are told apart
 * by the text Picture() returns, such as "picture 100x100". The last two tests call ImageItem and
 * ImageInfoItem directly, with no scene running.
 */
using System;
using System.Collections;
using UnityEngine;
using Xunit;

public class RoundTests : GameTest
{
    /// <summary>
    /// The object is looked up on each access, so after a reload it is the GameManager of the
    /// current scene.
    /// </summary>
    static GameManager GM => Find<GameManager>("GameManager");

    [Fact]
    public void PicturesShowInOrderAndAFindPaysAndProgressIsSavedAndResumed()
    {
        StartToMenu();
        PlayToPicture();
        Assert.Contains("picture 100x100", Picture());
        // At the start of a picture the countdown slider sits just under 1.
        Assert.True(GM.Slider.Value < 1 && GM.Slider.Value > 0.9f);
        Assert.Equal("Picture(Clone)", GM.ImageManag.NEXT.name);
        // The next picture is already cloned and waits off screen at x 3000 while the current one
        // shows.
        Assert.Equal(3000, GM.ImageManag.NEXT.transform.position.x);

        Click("Find");
        // A find while the countdown still runs pays 3. Later, once the slider is at 0, a find
        // pays 2, which makes the 5 checked below.
        Assert.Equal(3, Player.Money);
        Assert.True(WaitFor(() => Picture() != null && Picture().Contains("picture 120x90")));
        // A find saves the new picture number at once, and this is what the restart below reads
        // back.
        Assert.Equal(1, Player.LastImageNumber);

        // A restart reads the saved number back and goes on with the picture after it.
        PlayerPrefs.FilePath = PlayerPrefs.FilePath;
        Game.Start();
        Assert.True(WaitFor(() => Host.loadedLevel == 1));
        Host.RunFor(1.1f);
        PlayToPicture();
        Assert.Contains("picture 90x120", Picture());

        // Once the countdown is out a find pays 2; the last picture's find opens Coming Soon.
        GM.StopCoroutine("DropSliderValue");
        GM.Slider.Value = 0;
        Click("Find");
        Assert.Equal(5, Player.Money);
        Assert.True(WaitFor(() => Shown("ComingSoonWindow")));
    }

    [Fact]
    public void WithNoConnectionTheMessageShowsAndBlinks()
    {
        // The connection check is given an address that does not answer, so entering the game must
        // show the NoConnection text.
        Game.ConnectionCheckUrl = "http://127.0.0.1:9/";
        StartToMenu();
        Click("Play");
        Assert.True(WaitFor(() => Host.loadedLevel == 3));
        var text = Find<tk2dTextMesh>("NoConnection");
        Assert.True(text.enabled);
        // The blink shows as the green channel dropping to 0 and coming back to 1, each within 3
        // seconds.
        Assert.True(WaitFor(() => text.color.g == 0, 3));
        Assert.True(WaitFor(() => text.color.g == 1, 3));
        // With no connection, no image list is ever loaded.
        Assert.Null(GM.ImageManag.ImageInfoItems);
    }

    [Fact]
    public void FailCostsFiveOrOpensTheShopWhenCoinsAreShort()
    {
        StartToMenu();
        Player.Money = 7;
        PlayToPicture();
        Click("Fail");
        // A fail costs 5, so 7 becomes 2.
        Assert.Equal(2, Player.Money);
        Click("Fail");
        // With 2 coins, under the price of 5, a fail takes nothing and opens the shop instead.
        Assert.Equal(2, Player.Money);
        Assert.True(WaitFor(() => Shown("ShopWindow") && !Shown("GameWindow")));
        // The round stays paused while the shop covers it, and Back lifts the pause.
        Assert.True(GM.Pause);
        Click("Back");
        Assert.True(WaitFor(() => Shown("GameWindow")));
        Assert.False(GM.Pause);
    }

    [Fact]
    public void HelpCostsFortyAndFlashesTheHintAtTheHiddenFigure()
    {
        StartToMenu();
        Player.Money = 45;
        PlayToPicture();
        Click("Help");
        // Help costs 40, so 45 becomes 5.
        Assert.Equal(5, Player.Money);
        var hint = Find<tk2dSprite>("Hint");
        var item = GM.ImageManag.NOW.GetComponent<ImageItem>();
        var at = GM.ImageManag.NOW.transform.position;
        // The hint sits at the picture's position plus the item's CenterX and CenterY scaled by
        // 100.
        Assert.Equal(at.x + item.CenterX * 100, hint.transform.position.x, 3);
        Assert.Equal(at.y + item.CenterY * 100, hint.transform.position.y, 3);
        Assert.True(WaitFor(() => hint.color.a > 0.5f, 1));
        Host.RunFor(2.1f);
        // The hint fades in past half alpha within a second and is fully clear again after about 2
        // more seconds.
        Assert.Equal(0, hint.color.a);
        Click("Help");
        Assert.Equal(5, Player.Money);
        // With 5 coins, short of 40, Help opens the shop and takes nothing.
        Assert.True(WaitFor(() => Shown("ShopWindow")));
    }

    [Fact]
    public void SkipCostsFiftyFiveAndMovesOnThenComingSoonAfterTheLast()
    {
        StartToMenu();
        Player.Money = 110;
        // With the saved number set to 0, the round opens on 120x90.
        Player.LastImageNumber = 0;
        PlayToPicture();
        Assert.Contains("picture 120x90", Picture());
        Click("Skip");
        // A skip costs 55, so 110 becomes 55 and the next skip leaves 0.
        Assert.Equal(55, Player.Money);
        Assert.True(WaitFor(() => Picture() != null && Picture().Contains("picture 90x120")));
        // LastShowed turns true once the final picture, 90x120, is up, and the skip after it opens
        // Coming Soon.
        Assert.True(GM.ImageManag.LastShowed);
        Click("Skip");
        Assert.Equal(0, Player.Money);
        Assert.True(WaitFor(() => Shown("ComingSoonWindow") && !Shown("GameWindow")));
        Click("Play");
        Assert.Contains("[browser] opens https://itunes.apple.com/app/id807443086", Output.ToString());
        Click("Back");
        Assert.True(WaitFor(() => Host.loadedLevel == 1));

        // Escape in the menu passes over the windows of the game scene, which are gone.
        Host.RunFor(1.1f);
        Host.PressKey(KeyCode.Escape);
        Host.RunFor(1.1f);
        Assert.True(Shown("MainWindow"));
        // Nothing in the run may have logged an error line.
        Assert.DoesNotContain("ERROR", Output.ToString());
    }

    [Fact]
    public void HitBoxComesFromTheItemsPlaceAndSize()
    {
        var item = new GameObject("Picture").AddComponent<ImageItem>();
        item.Box = item.gameObject.AddComponent<BoxCollider>();
        item.SetContent(new ImageInfoItem(new Hashtable
        {
            ["imageurl"] = "http://127.0.0.1:9/none.png", ["x"] = "500", ["y"] = "400", ["width"] = "100", ["heigth"] = "200"
        }));
        // The numbers come from x 500, y 400, width 100 and heigth 200. The size runs 0.012 per
        // pixel, so 100 gives 1.2 and 200 gives 2.4.
        Assert.Equal(0.6f, item.Box.center.x, 4);
        Assert.Equal(0f, item.Box.center.y, 4);
        Assert.Equal(1.2f, item.Box.size.x, 4);
        Assert.Equal(2.4f, item.Box.size.y, 4);
        // CenterX reports the same value as the collider's center on x.
        Assert.Equal(item.Box.center.x, item.CenterX);
    }

    [Fact]
    public void ParseItemsReadsTheListAndRefusesNumbers()
    {
        var items = ImageInfoItem.ParseItems("{\"images\": [{\"imageurl\": \"a.png\", \"x\": \"1\", \"y\": \"2\", \"width\": \"3\", \"heigth\": \"4\"}," +
            "{\"imageurl\": \"b.png\", \"x\": \"5\", \"y\": \"6\", \"width\": \"7\", \"heigth\": \"8\"}]}");
        Assert.Equal(2, items.Count);
        Assert.Equal("b.png", items[1].ImageUrl);
        Assert.Equal(new[] { 5, 6, 7, 8 }, new[] { items[1].X, items[1].Y, items[1].Width, items[1].Heigth });
        // Each field must be a JSON string. An x given as the number 1 makes parsing throw.
        Assert.ThrowsAny<Exception>(() => ImageInfoItem.ParseItems("{\"images\": [{\"imageurl\": \"a.png\", \"x\": 1, \"y\": \"2\", \"width\": \"3\", \"heigth\": \"4\"}]}"));
    }
}
