using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts the game afresh through the example, with a new player's storage, the
/// console captured, and the picture server stand-in on this machine.
/// </summary>
public abstract class GameTest : IDisposable
{
    static readonly Lazy<Process> Server = new Lazy<Process>(() =>
    {
        var root = AppContext.BaseDirectory;
        while (!Directory.Exists(Path.Combine(root, "stubs", "pictures"))) root = Path.GetDirectoryName(root);
        var server = Process.Start(new ProcessStartInfo("python3", "-m http.server 8765 --bind 127.0.0.1 --directory stubs/pictures")
        {
            WorkingDirectory = root, RedirectStandardError = true, RedirectStandardOutput = true
        });
        AppDomain.CurrentDomain.ProcessExit += (s, e) => server.Kill();
        using var http = new HttpClient();
        for (int i = 0; i < 50 && !Answers(http); i++) System.Threading.Thread.Sleep(100);
        return server;
    });

    static bool Answers(HttpClient http)
    {
        try { return http.GetAsync(Game.PictureServer).Result.IsSuccessStatusCode; }
        catch (AggregateException) { return false; }
    }

    readonly TextWriter console = Console.Out;
    protected readonly StringWriter Output = new StringWriter();

    protected GameTest()
    {
        _ = Server.Value;
        Console.SetOut(Output);
        PlayerPrefs.FilePath = Path.GetTempFileName();
        Application.systemLanguage = SystemLanguage.English;
        Screen.width = 640;
        Screen.height = 1136;
        Screen.orientation = ScreenOrientation.Portrait;
        Game.ConnectionCheckUrl = Game.PictureServer;
    }

    public void Dispose() => Console.SetOut(console);

    protected static PlayerInformation Player => PlayerInformation.SharedInformation;

    /// <summary>Starts the game and waits for the menu to have slid in.</summary>
    protected static void StartToMenu()
    {
        Game.Start();
        Assert.True(WaitFor(() => Host.loadedLevel == 1));
        Host.RunFor(1.1f);
    }

    /// <summary>Clicks once the item has slid in and no curtain covers the screen.</summary>
    protected static void Click(string name)
    {
        string result;
        for (int i = 0; !(result = Game.Click(name)).StartsWith("clicked") && i < 100; i++) Host.RunFor(0.05f);
        Assert.Equal("clicked " + name, result);
    }

    protected static bool WaitFor(Func<bool> condition, float seconds = 5)
    {
        for (float t = 0; !condition(); t += 0.05f)
        {
            if (t > seconds) return false;
            Host.RunFor(0.05f);
        }
        return true;
    }

    protected static T Find<T>(string name) where T : class => GameObject.Find(name)?.GetComponent<T>();

    /// <summary>The window under this name that is on screen, at the origin.</summary>
    protected static bool Shown(string window) => Host.SceneObjects().Any(go => go.name == window && go.transform.position.x == 0);

    /// <summary>Plays from the menu until the first picture of the round is on screen.</summary>
    protected static void PlayToPicture()
    {
        Click("Play");
        Assert.True(WaitFor(() => Host.loadedLevel == 3));
        Assert.True(WaitFor(() => Find<GameManager>("GameManager").ImageManag.ImageShowed));
        Host.RunFor(0.2f);
    }

    protected static string Picture() => Game.Look().FirstOrDefault(line => line.Contains("Image at (0, 220"));
}
