// Stand-in for NGUI's widgets: UIRect, UIWidget, UILabel, UITexture, UISprite and UIPanel (state only, nothing is drawn).
using EngineHost;
using UnityEngine;

/// <summary>Something with an alpha: a widget or a panel. TweenAlpha drives it.</summary>
public abstract class UIRect : MonoBehaviour
{
    public abstract float alpha { get; set; }
}

/// <summary>A drawable element: colour (alpha is the colour's alpha) and depth.</summary>
public class UIWidget : UIRect
{
    private Color mColor = Color.white;

    public Color color
    {
        get { return mColor; }
        set { mColor = value; }
    }

    public override float alpha
    {
        get { return mColor.a; }
        set { mColor.a = value; }
    }

    public int depth { get; set; }

    /// <summary>Would size the widget to its art; the stand-in has no sizes, so it does nothing.</summary>
    public void MakePixelPerfect()
    {
    }
}

/// <summary>A text widget. With Engine.EchoLabels on, each change of text is printed as "name: text".</summary>
public class UILabel : UIWidget
{
    public enum Effect { None, Shadow, Outline }

    public Effect effectStyle { get; set; }

    private string mText = "";

    public string text
    {
        get { return mText; }
        set
        {
            string v = value ?? "";
            if (v == mText)
                return;
            mText = v;
            if (Engine.EchoLabels)
                Engine.Print(gameObject.name + ": " + v);
        }
    }
}

/// <summary>A widget showing a texture.</summary>
public class UITexture : UIWidget
{
    public Texture mainTexture { get; set; }
}

/// <summary>A widget showing a sprite of an atlas, by name.</summary>
public class UISprite : UIWidget
{
    public string spriteName { get; set; } = "";
}

/// <summary>A panel: its alpha applies to everything under it.</summary>
public class UIPanel : UIRect
{
    public override float alpha { get; set; } = 1f;
}
