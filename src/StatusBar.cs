/*
 * Keeps one status bar alive across scenes. To show a message, it slides up by yOffset from a
 * resting position, with a load, success or error animation, and it slides back down to close.
 * Tweens run independently of time scale, so the bar still moves while the game is paused. The
 * timed overloads chain show, wait and close in a tween sequence.
 */
using Holoville.HOTween;
using UnityEngine;

public class StatusBar : MonoBehaviour
{
    public static StatusBar SharedBar { get; set; }

    public tk2dSpriteAnimator LoaderSprite;
    public tk2dTextMesh StatusText;
    
    /// <summary>
    /// This is the resting, hidden position. The shown position is yOffset higher, and both Show
    /// and Close tween relative to it.
    /// </summary>
    private Vector3 startPosition;
    public float speed = 1f;
    public float yOffset = 64f;

    /// <summary>
    /// Scenes 0 and 1 keep the current position. Otherwise the bar is parked relative to the camera
    /// and that becomes the new rest. For example, a camera at (0,0,-10) puts the bar at
    /// (0,-20,-7), and showing it moves it to y 44.
    /// </summary>
    void OnLevelWasLoaded(int level)
    {
        if (level == 0 || level == 1)
        {
            return;
        }

        var camera = tk2dCamera.Instance;
        if (camera != null)
        {
            var pos = camera.transform.position;
            pos.y -= 20f;
            pos.z += 3f;
            transform.position = pos;
        }
        startPosition = transform.position;
    }

    void Start()
    {
        // Kept across scene loads. The last bar to start becomes the shared one, and the bar it
        // replaces goes.
        if (SharedBar != null)
        {
            Destroy(SharedBar.gameObject);
        }
        DontDestroyOnLoad(this);
        SharedBar = this;
        name = typeof(StatusBar).Name;
        startPosition = transform.position;
    }

    /// <summary>
    /// Sets the status at once, slides in, stays for time seconds, then slides out.
    /// </summary>
    public void ShowBar(BarStatus status, string text, float time)
    {
        SetStatus(status, text);
        var seq = new Sequence();
        seq.AppendCallback(ShowBar);
        seq.AppendInterval(time);
        seq.AppendCallback(CloseBar);
        seq.Play();
    }

    public void ShowBar(BarStatus status, string text)
    {
        SetStatus(status, text);
        ShowBar();
    }

    public void ShowBar()
    {
        HOTween.To(transform, speed, new TweenParms()
            .Prop("position", new Vector3(startPosition.x, startPosition.y + yOffset, startPosition.z))
            .Ease(EaseType.EaseOutBack)
            .TimeScale(1f)
            .UpdateType(UpdateType.TimeScaleIndependentUpdate)
            );
    }

    /// <summary>
    /// Text is committed before the animation starts, and any status other than Load or Success
    /// plays "Error".
    /// </summary>
    public void SetStatus(BarStatus status, string text)
    {
        StatusText.text = text;
        StatusText.Commit();
        switch (status)
        {
            case BarStatus.Load:
                LoaderSprite.Play("Loading");
                break;
            case BarStatus.Success:
                LoaderSprite.Play("Success");
                break;
            default:
                LoaderSprite.Play("Error");
                break;
        }
    }

    public void CloseBar(BarStatus status, string text)
    {
        SetStatus(status, text);
        CloseBar();
    }

    /// <summary>
    /// The bar stays up with the new status for time seconds and then slides out.
    /// </summary>
    public void CloseBar(BarStatus status, string text, float time)
    {
        SetStatus(status, text);
        var seq = new Sequence();
        seq.AppendInterval(time);
        seq.AppendCallback(CloseBar);
        seq.Play();
    }

    public void CloseBar()
    {
        HOTween.To(transform, speed, new TweenParms()
            .Prop("position", new Vector3(startPosition.x, startPosition.y, startPosition.z))
            .Ease(EaseType.EaseInBack)
            .TimeScale(1f)
            .UpdateType(UpdateType.TimeScaleIndependentUpdate)
            );
    }
}
