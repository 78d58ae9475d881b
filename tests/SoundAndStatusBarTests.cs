/*
 * Exercises SoundManager.SharedManager and StatusBar.SharedBar. For sound, it covers the
 * background sequence cycling theme1 and theme2, stopping and looping, the effect start rules,
 * volume settings and fades. Starts are counted in the Output log: effects by "<clip> plays
 * <clip>" lines and background clips by "SoundManager plays" lines. The status bar test times the
 * bar's show and hide and checks where it sits in the game scene.
 */
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

public class SoundAndStatusBarTests : GameTest
{
    static SoundManager Sound => SoundManager.SharedManager;
    static AudioSource Background => Sound.GetComponent<AudioSource>();

    int Starts(string clip) => Regex.Matches(Output.ToString(), clip + " plays " + clip).Count;
    int BackgroundStarts() => Regex.Matches(Output.ToString(), "SoundManager plays").Count;

    [Fact]
    public void BackgroundSequenceMovesOnToItsNextClip()
    {
        Game.Start();
        Host.RunFor(0.1f);
        var first = Background.clip.name;
        Assert.Contains(first, new[] { "theme1", "theme2" });
        // The sequence changes clip and comes back to the first one within 6 seconds each time.
        Assert.True(WaitFor(() => Background.clip.name != first, 6));
        Assert.True(WaitFor(() => Background.clip.name == first, 6));

        // A clip played by name has its whole length before the sequence moves on.
        Assert.True(WaitFor(() => Background.clip.name == "theme2", 6));
        Host.RunFor(1f);
        int starts = BackgroundStarts();
        Sound.PlayBackground("theme1", true);
        Host.RunFor(3f);
        // Two starts in 3 seconds means the named clip and one more start by the sequence after
        // it.
        Assert.Equal(starts + 2, BackgroundStarts());
    }

    [Fact]
    public void StoppedBackgroundStaysStoppedAndTheSequenceStartsAgain()
    {
        Game.Start();
        Host.RunFor(0.1f);
        Sound.StopBackground();
        Host.RunFor(2.5f);
        // After StopBackground, nothing restarts the background within 2.5 seconds.
        Assert.False(Background.isPlaying);

        // Without a sequence, a clip played by name just loops.
        Sound.PlayBackground("theme1", true);
        int starts = BackgroundStarts();
        Host.RunFor(2.5f);
        // No new start in 2.5 seconds while the clip still plays means the source itself loops.
        Assert.Equal(starts, BackgroundStarts());
        Assert.True(Background.isPlaying);

        Sound.PlayBackgroundSequence("background");
        // Restarting the named sequence gives exactly one new start within 1.5 seconds.
        Assert.True(WaitFor(() => BackgroundStarts() == starts + 1, 1.5f));
    }

    [Fact]
    public void EffectsKeepToTheLimitAndAreNotStartedTwiceAtOnce()
    {
        Game.Start();
        Host.RunFor(0.1f);
        Sound.PlayEffect2D("theme2", isLooped: true);
        Object.Destroy(GameObject.Find("theme2"));
        Host.RunFor(0.05f);

        Sound.PlayEffect2D("theme1");
        Sound.PlayEffect2D("theme1");
        // A second call for the same clip in the same moment is not started again. After 0.05
        // seconds the same call starts it.
        Assert.Equal(1, Starts("theme1"));
        Host.RunFor(0.05f);
        Sound.PlayEffect2D("theme1");
        Assert.Equal(2, Starts("theme1"));
        Sound.PlayEffect2D("theme2");
        Assert.Equal(1, Starts("theme2"));
        Sound.PlayEffect2D("theme2", isImportant: true);
        // The isImportant call adds a start for theme2 right after the plain call.
        Assert.Equal(2, Starts("theme2"));
    }

    [Fact]
    public void EffectsStopByNameAndTakeTheirVolumeFromTheSettings()
    {
        Game.Start();
        Host.RunFor(0.1f);
        // This source goes with the menu's camera when the menu loads again.
        Sound.PlayEffect3D("theme1", tk2dCamera.Instance.transform, isLooped: true);
        Application.LoadLevel("Menu");
        Host.RunFor(0.05f);
        Sound.EffectVolume = 0.5f;
        Sound.MainVolume = 0.8f;
        Sound.PlayEffect2D("theme1", 0.5f, isLooped: true);
        var effect = GameObject.Find("theme1").GetComponent<AudioSource>();
        // The effect's volume is the call's 0.5 times EffectVolume 0.5 times MainVolume 0.8, which
        // is 0.2.
        Assert.Equal(0.2f, effect.volume, 4);
        // The background's own level of 0.3 is scaled by MainVolume, which gives 0.24.
        Assert.Equal(0.3f * 0.8f, Background.volume, 4);
        Host.RunFor(2.5f);
        Assert.True(Sound.IsEffectPlaying("theme1"));
        Sound.StopEffect("theme1");
        Assert.False(Sound.IsEffectPlaying("theme1"));

        Sound.IsMute = true;
        Assert.True(Sound.IsMute);
        // Mute sets the background to 0, and unmuting gives back 0.3.
        Assert.Equal(0, Background.volume);
        Sound.IsMute = false;
        Assert.Equal(0.3f, Background.volume, 4);
    }

    [Fact]
    public void BackgroundFadesOutThenTheNewClipFadesIn()
    {
        Game.Start();
        Host.RunFor(1.2f);
        var next = Background.clip.name == "theme1" ? "theme2" : "theme1";
        // The sequence's coroutines are stopped first, so only the requested fade acts on the
        // source.
        Sound.StopAllCoroutines();
        Sound.PlayBackground(next, 1f, true);
        Host.RunFor(0.5f);
        // Halfway through the one-second fade out, the old clip is still playing at a volume
        // between 0.05 and 0.25.
        Assert.InRange(Background.volume, 0.05f, 0.25f);
        Assert.NotEqual(next, Background.clip.name);
        Assert.True(WaitFor(() => Background.clip.name == next, 1));
        // The new clip starts almost silent and is back at 0.3 about a second later.
        Assert.True(Background.volume < 0.1f);
        Host.RunFor(1.1f);
        Assert.Equal(0.3f, Background.volume, 4);
    }

    [Fact]
    public void StatusBarShowsForATimeAndMovesUnderTheCameraInLaterScenes()
    {
        StartToMenu();
        var bar = StatusBar.SharedBar;
        var hidden = bar.transform.position;
        bar.ShowBar(BarStatus.Success, "Saved", 2f);
        Assert.Equal("Success", bar.LoaderSprite.CurrentClip);
        Assert.Equal("Saved", bar.StatusText.text);
        Host.RunFor(1.5f);
        // Partway through its 2 seconds, the bar sits lowered by yOffset from its hidden place. It
        // is back there by 3.3 seconds.
        Assert.Equal(hidden.y + bar.yOffset, bar.transform.position.y, 2);
        Host.RunFor(1.8f);
        Assert.Equal(hidden.y, bar.transform.position.y, 2);

        Click("Play");
        Assert.True(WaitFor(() => Host.loadedLevel == 3));
        var camera = tk2dCamera.Instance.transform.position;
        // In the game scene the bar sits at the camera's x, 20 below it and 3 further on z.
        Assert.Equal(new[] { camera.x, camera.y - 20, camera.z + 3 }, new[] { bar.transform.position.x, bar.transform.position.y, bar.transform.position.z });
    }
}
