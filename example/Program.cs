// The start: does the engine's part for the game's scripts. It builds the four scenes as the
// game's scene files would hold them, wires every field as the inspector would, loads scene 0 and
// runs frames, reading typed commands: click NAME, key Escape, wait SECONDS, look, quit.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using Assets.Scripts.IAP;
using UnityEngine;

public static class Game
{
    /// <summary>The picture server stand-in on this machine.</summary>
    public const string PictureServer = "http://127.0.0.1:8765/";
    public static string ConnectionCheckUrl = PictureServer;

    static void Main()
    {
        // Scene 0 is built and awoken before the input thread exists, so its Awake calls run
        // before any command is read.
        Start();
        // Console.ReadLine blocks, so lines are read on a background thread into this queue while
        // the main thread keeps running frames between commands.
        var commands = new BlockingCollection<string>();
        new Thread(() =>
        {
            for (string line; (line = Console.ReadLine()) != null;) commands.Add(line);
            // End of input marks the queue complete. The loop below still takes any commands
            // already queued, because IsCompleted turns true only once the queue is also empty.
            commands.CompleteAdding();
        }) { IsBackground = true }.Start();
        while (!commands.IsCompleted)
        {
            if (!commands.TryTake(out var command))
            {
                // With no command waiting, about 30 ms of frames run, each after a 15 ms sleep, so
                // scripts and downloads keep moving while the user types.
                Host.RunFor(0.03f);
                continue;
            }
            // The split keeps everything after the first space as one argument: "click Buy100"
            // gives "click" and "Buy100". A blank line gives "" and falls to the empty case. A
            // doubled space leaves a leading space in the name, which then matches no item.
            var words = command.Trim().Split(' ', 2);
            var argument = words.Length > 1 ? words[1] : "";
            switch (words[0])
            {
                case "click": Console.WriteLine(Click(argument)); break;
                // The parse is case-sensitive, so "key escape" presses KeyCode.None. The press is
                // only queued here; it reaches Input.GetKeyDown on the next frame, when Frame
                // moves it into keysDown.
                case "key": Host.PressKey(Enum.TryParse<KeyCode>(argument, out var key) ? key : KeyCode.None); break;
                // An unreadable or negative number becomes 0. RunFor still runs one frame, because
                // its loop tests the time only after a frame.
                case "wait": Host.RunFor(float.TryParse(argument, NumberStyles.Float, CultureInfo.InvariantCulture, out var seconds) ? seconds : 0); break;
                case "look": Console.WriteLine(string.Join("\n", Look())); break;
                case "quit": commands.CompleteAdding(); break;
                case "": break;
                default: Console.WriteLine("commands: click NAME, key Escape, wait SECONDS, look, quit"); break;
            }
        }
        // PlayerPrefs reach the file only on Save, so coins and progress from this session are
        // written here, after quit or end of input.
        PlayerPrefs.Save();
    }

    /// <summary>A new start of the game: scenes in build order, then scene 0.</summary>
    public static void Start()
    {
        // Restart destroys every object and the scene list and resets statics, so the scenes must
        // be added again after it. This lets Start be called again for a fresh run.
        Host.Restart(typeof(FirstLoader).Assembly);
        // The order of these calls is the build index: start is 0, Menu 1, LevelLoader 2, Game 3.
        // Application.LoadLevel finds a scene by this name.
        Host.AddScene("start", BuildStart);
        Host.AddScene("Menu", BuildMenu);
        Host.AddScene("LevelLoader", BuildLevelLoader);
        Host.AddScene("Game", BuildGame);
        // loadedLevel is -1 after Restart, so this first load builds the start scene at once and
        // sends no OnLevelWasLoaded.
        Host.LoadLevel(0);
    }

    /// <summary>The screen is a screen-sized view whose lower left corner is the camera.</summary>
    static bool OnScreen(GameObject go)
    {
        var camera = tk2dCamera.Instance;
        // A destroyed or never-made camera compares equal to null, so the view then centres on the
        // origin. The start scene has no camera and uses this fallback.
        var corner = camera != null ? camera.transform.position : new Vector3(-Screen.width / 2f, -Screen.height / 2f, 0);
        var p = go.transform.position;
        // Only the object's position is tested, not its size. With a 640 by 1136 screen and the
        // corner at (-320, -568), x must lie in -320..320 and y in -568..568. A window parked at x
        // 5000 and all its children are therefore off screen.
        return p.x >= corner.x && p.x <= corner.x + Screen.width && p.y >= corner.y && p.y <= corner.y + Screen.height;
    }

    /// <summary>Clicks an item on screen, unless a collider of no item (a curtain) covers the screen.</summary>
    public static string Click(string name)
    {
        // SceneObjects gives only active objects, so an item on an inactive object can never be
        // clicked.
        var onScreen = Host.SceneObjects().Where(OnScreen).ToList();
        // Several windows have an item named "Back". The first on-screen match in
        // parents-before-children order wins, and hidden windows at x 5000 are already filtered
        // out.
        var item = onScreen.Select(go => go.GetComponent<tk2dUIItem>()).FirstOrDefault(i => i != null && i.name == name);
        if (item == null)
        {
            return "no " + name + " on screen";
        }
        // Any enabled BoxCollider on an on-screen object without a tk2dUIItem counts as a curtain
        // and blocks every click. Colliders on items, such as a picture's Fail and Find, never
        // block.
        if (onScreen.Any(go => go.GetComponent<tk2dUIItem>() == null && go.GetComponent<BoxCollider>() is BoxCollider c && c.enabled))
        {
            return name + " is covered";
        }
        // The handlers run at once, without a frame. Anything they start through coroutines,
        // tweens or a scene load shows only after the next wait or idle frames.
        item.SimulateClick();
        return "clicked " + name;
    }

    /// <summary>What the screen shows: each visible object with its place, text, colour or picture.</summary>
    public static IEnumerable<string> Look()
    {
        yield return "scene " + Host.loadedLevel + ", coins " + PlayerInformation.SharedInformation.Money;
        foreach (var go in Host.SceneObjects().Where(OnScreen))
        {
            var sprite = go.GetComponent<tk2dBaseSprite>();
            var text = go.GetComponent<tk2dTextMesh>();
            var item = go.GetComponent<tk2dUIItem>();
            var shown = new List<string>();
            // A disabled text and a sprite with zero alpha are left out. A closed window's
            // transparent curtain therefore prints nothing.
            if (text != null && text.enabled) shown.Add("text \"" + text.text + "\" " + text.color);
            if (sprite != null && sprite.color.a > 0) shown.Add("sprite " + sprite.color);
            // Collection is set only by SetSprite, so this line appears once a downloaded picture
            // has been given to the sprite. Its size is the decoded texture's.
            if (sprite != null && sprite.color.a > 0 && sprite.Collection != null)
                shown.Add("picture " + sprite.Collection.Texture.width + "x" + sprite.Collection.Texture.height);
            if (go.GetComponent<tk2dSpriteAnimator>() is tk2dSpriteAnimator animator) shown.Add("animation " + animator.CurrentClip);
            if (go.GetComponent<tk2dUIScrollbar>() is tk2dUIScrollbar bar) shown.Add("value " + bar.Value.ToString("0.00", CultureInfo.InvariantCulture));
            if (item != null) shown.Add("[button]");
            if (item != null && go.GetComponent<BoxCollider>() is BoxCollider box) shown.Add("hit area " + box.size + " at " + box.center);
            // An object with nothing to show, such as an empty parent, is left out of the list.
            if (shown.Count > 0) yield return "  " + go.name + " at " + go.transform.position + ": " + string.Join(", ", shown);
        }
    }

    /// <summary>
    /// The parent is set while the object still sits at (0, 0, 0), and the local position is set
    /// afterwards. The given x, y and z are therefore relative to the parent.
    /// </summary>
    static GameObject Make(string name, Transform parent = null, float x = 0, float y = 0, float z = 0)
    {
        var go = new GameObject(name);
        go.transform.parent = parent;
        go.transform.localPosition = new Vector3(x, y, z);
        return go;
    }

    static T Add<T>(string name, Transform parent = null, float x = 0, float y = 0, float z = 0) where T : Component =>
        Make(name, parent, x, y, z).AddComponent<T>();

    static tk2dTextMesh Text(string name, Transform parent, float x, float y, string text)
    {
        var mesh = Add<tk2dTextMesh>(name, parent, x, y);
        mesh.text = text;
        return mesh;
    }

    static tk2dSprite Sprite(string name, Transform parent, float x, float y, float z, Color color)
    {
        var sprite = Add<tk2dSprite>(name, parent, x, y, z);
        sprite.color = color;
        return sprite;
    }

    /// <summary>A window, shown at the origin or parked at x 5000, with its curtain and collider.</summary>
    static T Window<T>(string name, bool shown) where T : Window
    {
        // A hidden window sits at x 5000, far outside the 640-pixel view, so OnScreen drops it and
        // all its children.
        var window = Add<T>(name, null, shown ? 0 : 5000);
        // The curtain is transparent black at z -10, in front of the window's items. Its collider
        // starts disabled so that Click is not blocked until a script enables it.
        window.curtain = Sprite("curtain", window.transform, 0, 0, -10, new Color(0, 0, 0, 0));
        window.curtain.gameObject.AddComponent<BoxCollider>().enabled = false;
        return window;
    }

    /// <summary>
    /// For 640 by 1136 the camera sits at (-320, -568), which centres the view on the origin where
    /// shown windows are placed. Each scene except start makes its own camera.
    /// </summary>
    static void Camera() => Add<tk2dCamera>("Camera", null, -Screen.width / 2f, -Screen.height / 2f, -10);

    static void BuildStart()
    {
        Make("FirstLoader").AddComponent<FirstLoader>();
        var sound = Make("SoundManager").AddComponent<SoundManager>();
        sound.Clips = new AudioClip[0];
        // Both tracks share the "background" sequence, with indexes set by position: theme1 is 0
        // and theme2 is 1.
        sound.Backgrounds = new[] { "theme1", "theme2" }.Select((clip, i) =>
            new SoundManager.BackgroundSequence { ClipName = clip, SequenceName = "background", SequenceIndex = i }).ToArray();
        // The bar sits 20 below the bottom edge: y = -1136 / 2 - 20 = -588. That is below the
        // fallback view's -568, so Look and Click do not see it.
        var bar = Add<StatusBar>("StatusBar", null, 0, -Screen.height / 2f - 20, -5);
        bar.LoaderSprite = Add<tk2dSpriteAnimator>("StatusAnimation", bar.transform, -250);
        bar.LoaderSprite.gameObject.AddComponent<tk2dSprite>();
        bar.StatusText = Text("StatusText", bar.transform, 0, 0, "");
        Make("IAPManager").AddComponent<IAPManager>();
    }

    static void BuildMenu()
    {
        Camera();
        // The main window starts hidden; StartWindow holds it and so can show it later.
        var main = Window<MainWindowControl>("MainWindow", false);
        main.PlayButton = Add<tk2dUIItem>("Play", main.transform, 0, 100);
        main.ShopButton = Add<tk2dUIItem>("Shop", main.transform, 0, 0);
        main.PublishButton = Add<tk2dUIItem>("Publish", main.transform, 0, -100);
        main.App = Add<tk2dUIItem>("App", main.transform, 0, -200);
        // MoneyCount goes on the same object as the Coins text, at (200, 500) relative to the main
        // window.
        Text("Coins", main.transform, 200, 500, "").gameObject.AddComponent<MoneyCount>();
        // Menu and Game each build their own shop window, since every scene's objects are made
        // anew on load.
        main.ShopWindow = BuildShop();
        var publish = Window<PublishWindowControl>("PublishWindow", false);
        publish.PublishButton = Add<tk2dUIItem>("Share", publish.transform, 0, 0);
        publish.BackButtton = Add<tk2dUIItem>("Back", publish.transform, 0, -400);
        main.PublishWindow = publish;
        Window<StartWindow>("StartWindow", false).MainWindow = main;
    }

    static ShopWindowControl BuildShop()
    {
        var shop = Window<ShopWindowControl>("ShopWindow", false);
        shop.BackButton = Add<tk2dUIItem>("Back", shop.transform, 0, -400);
        shop.Buy100 = Add<tk2dUIItem>("Buy100", shop.transform, 0, 300);
        shop.Buy300 = Add<tk2dUIItem>("Buy300", shop.transform, 0, 200);
        shop.Buy700 = Add<tk2dUIItem>("Buy700", shop.transform, 0, 100);
        shop.Buy1500 = Add<tk2dUIItem>("Buy1500", shop.transform, 0, 0);
        shop.Buy4500 = Add<tk2dUIItem>("Buy4500", shop.transform, 0, -100);
        // The Load sprite sits at z -100, in front of the shop's buttons, and starts fully opaque.
        shop.Load = Sprite("Load", shop.transform, 0, 117, -100, new Color(1, 1, 1, 1));
        return shop;
    }

    static void BuildLevelLoader()
    {
        Camera();
        var loader = Make("Loader");
        loader.AddComponent<Loader>();
        var target = loader.AddComponent<TargetSceneLoader>();
        target.text = Text("LoadingText", loader.transform, 0, 0, "Loading...");
        target.helpText = Text("HelpText", loader.transform, 0, -100, "Find him in every picture");
    }

    static void BuildGame()
    {
        Camera();
        // This is the only window built shown, so the game screen is visible as soon as the scene
        // loads.
        var window = Window<GameWindowControl>("GameWindow", true);
        var gm = Add<GameManager>("GameManager", window.transform);
        var images = Add<ImageManager>("ImageManager", window.transform);
        window.GM = gm;
        window.Back = Add<tk2dUIItem>("Back", window.transform, -250, 520);
        gm.ImageManag = images;
        gm.Slider = Add<tk2dUIScrollbar>("Countdown", window.transform, 0, -200);
        gm.MoneyCountText = Text("Coins", window.transform, 200, 520, "");
        gm.Skip = Add<tk2dUIItem>("Skip", window.transform, 150, -350);
        gm.Help = Add<tk2dUIItem>("Help", window.transform, -150, -350);
        gm.HelpImage = Sprite("Hint", window.transform, 0, 0, -1, new Color(1, 1, 1, 1));
        gm.ShopWindow = BuildShop();
        // GameManager and ImageManager share one Coming Soon window object.
        gm.ComingSoonWindow = images.ComingSoonWindow = BuildComingSoon();

        var prefab = new GameObject("Picture");
        // Taken out of the root list, the prefab is no scene object. It is never listed, awoken or
        // updated, and a scene load does not destroy it, because LoadLevel destroys only roots.
        // AddComponent awakes a behaviour only for an object in the scene.
        Host.KeepOutOfScene(prefab);
        var picture = prefab.AddComponent<ImageItem>();
        picture.Sprite = Sprite("Image", prefab.transform, 0, 0, 0, new Color(1, 1, 1, 1));
        // Fail sits at z -1 with a 12 by 12 hit area. Find sits further forward at z -2, and its
        // collider is the one kept as Box, which Instantiate remaps to each copy's own collider.
        picture.Fail = Add<tk2dUIItem>("Fail", prefab.transform, 0, 0, -1);
        picture.Fail.gameObject.AddComponent<BoxCollider>().size = new Vector3(12, 12, 0);
        picture.Find = Add<tk2dUIItem>("Find", prefab.transform, 0, 0, -2);
        picture.Box = picture.Find.gameObject.AddComponent<BoxCollider>();

        images.ImagePrefab = prefab;
        images.Parent = Make("Pictures", window.transform);
        // The loading sprite is parked at x 3000, off screen, until a script moves it.
        images.LoadAnimation = Sprite("Loading", window.transform, 3000, 245, -1, new Color(1, 1, 1, 1));
        images.Curtain = Sprite("PictureCurtain", window.transform, 0, 220, -3, new Color(1, 1, 1, 1));
        images.NoConnectionText = Text("NoConnection", window.transform, 0, 220, "No connection");
        // The no-connection text starts disabled, so Look hides it until a script enables it.
        images.NoConnectionText.enabled = false;
        images.NoConnectionText.gameObject.AddComponent<Blink>();
        images.ImagesListUrl = PictureServer + "images.json";
        // The address is copied when the Game scene is built, so a change to ConnectionCheckUrl
        // applies from the next load of that scene.
        images.ConnectionCheckUrl = ConnectionCheckUrl;
    }

    static ComingSoonWindowControl BuildComingSoon()
    {
        var soon = Window<ComingSoonWindowControl>("ComingSoonWindow", false);
        Text("ComingSoon", soon.transform, 0, 200, "Coming soon");
        soon.Back = Add<tk2dUIItem>("Back", soon.transform, 0, -400);
        soon.Play = Add<tk2dUIItem>("Play", soon.transform, 0, -200);
        return soon;
    }
}
