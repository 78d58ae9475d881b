// A plain stand-in for the 2D Toolkit: its renderer and UI items hold what they would draw, so
// the host can tell what is on screen, but draw nothing. Not the toolkit's code.
using System;
using UnityEngine;

public static class tk2dSystem
{
    static string platform;

    /// <summary>The asset scale that sprites load at; printed, since nothing is drawn.</summary>
    public static string CurrentPlatform
    {
        get => platform;
        set { platform = value; Console.WriteLine("[tk2d] assets at " + value); }
    }
}

public static class tk2dUITime
{
    public static float deltaTime => Time.deltaTime;
}

public class tk2dBaseSprite : MonoBehaviour
{
    public enum Anchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    [field: SerializeField] public Color color { get; set; } = new Color(1, 1, 1, 1);
    [field: SerializeField] public tk2dSpriteCollectionData Collection { get; private set; }

    public void SetSprite(tk2dSpriteCollectionData collection, int spriteId) => Collection = collection;
}

public class tk2dSprite : tk2dBaseSprite { }

public class tk2dTextMesh : MonoBehaviour
{
    [field: SerializeField] public string text { get; set; } = "";
    [field: SerializeField] public Color color { get; set; } = new Color(1, 1, 1, 1);

    public void Commit() { }
}

public class tk2dSpriteCollectionSize { }

/// <summary>A sprite collection made at run time from one texture, on its own scene object.</summary>
public class tk2dSpriteCollectionData : MonoBehaviour
{
    public Texture2D Texture { get; internal set; }
}

public static class tk2dSpriteGeomGen
{
    /// <summary>The anchor's offset from the picture's top left corner, in whole pixels.</summary>
    public static Vector2 GetAnchorOffset(tk2dBaseSprite.Anchor anchor, float width, float height)
    {
        int column = (int)anchor % 3, row = (int)anchor / 3;
        return new Vector2((int)(width * column / 2), (int)(height * row / 2));
    }
}

namespace tk2dRuntime
{
    public static class SpriteCollectionGenerator
    {
        public static tk2dSpriteCollectionData CreateFromTexture(Texture2D texture, tk2dSpriteCollectionSize size, Rect region, Vector2 anchor)
        {
            var collection = new GameObject("SpriteCollection").AddComponent<tk2dSpriteCollectionData>();
            collection.Texture = texture;
            return collection;
        }
    }
}

public class tk2dUIItem : MonoBehaviour
{
    public event Action OnClick;

    /// <summary>What the host calls when the item is clicked on screen.</summary>
    public void SimulateClick() => OnClick?.Invoke();
}

public class tk2dUIScrollbar : MonoBehaviour
{
    [field: SerializeField] public float Value { get; set; }
}

public class tk2dSpriteAnimator : MonoBehaviour
{
    [field: SerializeField] public string CurrentClip { get; private set; }

    public void Play(string clipName) => CurrentClip = clipName;
}

/// <summary>Its view is a screen-sized rectangle whose lower left corner is the camera's position.</summary>
public class tk2dCamera : MonoBehaviour
{
    public static tk2dCamera Instance { get; private set; }

    void Awake() => Instance = this;
}
