// Stand-in for the NGUI user-interface library: the widgets, labels, sprites, input field, scroll
// views, grid, root, tweens and NGUITools calls that the game's scripts use. Nothing is drawn; the
// game's start prints what they hold.
using System;
using System.Linq;
using UnityEngine;

public class UIWidget : MonoBehaviour
{
    public enum Pivot
    {
        TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight
    }

    public int width = 100;
    public int height = 100;
    public int depth;
    [SerializeField] Pivot mPivot = Pivot.Center;

    /// <summary>Moving the pivot moves localPosition with it, so the rectangle stays where it was.</summary>
    public Pivot pivot
    {
        get { return mPivot; }
        set
        {
            Vector3 p = transform.localPosition;
            transform.localPosition = new Vector3(p.x + (Column(value) - Column(mPivot)) * width, p.y + (Row(value) - Row(mPivot)) * height, p.z);
            mPivot = value;
        }
    }

    static float Column(Pivot p) { return (int)p % 3 * 0.5f; }

    static float Row(Pivot p) { return 1 - (int)p / 3 * 0.5f; }
}

public class UILabel : UIWidget
{
    public string text = string.Empty;
    public int fontSize = 30;
    public float alpha = 1;
}

public class UISprite : UIWidget
{
    public string spriteName;
    public Color color = Color.white;
}

public class UIInput : MonoBehaviour
{
    public UILabel label;
    public bool isSelected;
    [SerializeField] string mValue = string.Empty;

    /// <summary>The typed text, shown on the label.</summary>
    public string value
    {
        get { return mValue; }
        set
        {
            mValue = value;
            label.text = value;
        }
    }
}

/// <summary>Nothing scrolls in this stand-in, so the view is always at its start.</summary>
public class UIScrollView : MonoBehaviour
{
    public void ResetPosition()
    {
    }
}

public class UIGrid : MonoBehaviour
{
    public float cellHeight = 200;

    /// <summary>Puts the children in name order, one cell below another.</summary>
    public void Reposition()
    {
        Transform[] children = Enumerable.Range(0, transform.childCount).Select(transform.GetChild).OrderBy(t => t.name, StringComparer.Ordinal).ToArray();
        for (int i = 0; i < children.Length; i++)
        {
            children[i].SetSiblingIndex(i);
            children[i].localPosition = new Vector3(0, -i * cellHeight);
        }
    }
}

public class UIRoot : MonoBehaviour
{
    public int maximumHeight = 1536;
}

/// <summary>Plays while enabled, over duration seconds; at the end it sends callWhenFinished to eventReceiver.</summary>
public class UITweener : MonoBehaviour
{
    public float duration = 1;
    public GameObject eventReceiver;
    public string callWhenFinished;
    float factor;

    public void PlayForward()
    {
        factor = 0;
        enabled = true;
    }

    protected virtual void OnUpdate(float f)
    {
    }

    void Update()
    {
        factor = Math.Min(1, factor + Time.deltaTime / duration);
        OnUpdate(factor);
        if (factor >= 1)
        {
            factor = 0;
            enabled = false;
            if (eventReceiver != null)
            {
                eventReceiver.SendMessage(callWhenFinished);
            }
        }
    }
}

public class TweenPosition : UITweener
{
    public Vector3 from;
    public Vector3 to;
    public AnimationCurve animationCurve;

    protected override void OnUpdate(float f) { transform.localPosition = Vector3.Lerp(from, to, f); }
}

public static class NGUITools
{
    public static GameObject AddChild(GameObject parent, GameObject prefab)
    {
        GameObject go = UnityEngine.Object.Instantiate(prefab);
        go.transform.parent = parent.transform;
        go.transform.localPosition = Vector3.zero;
        return go;
    }

    public static void PlaySound(AudioClip clip, float volume, float pitch)
    {
        Debug.Log("Sound " + clip.name + " volume " + volume + " pitch " + pitch.ToString("0.00"));
    }
}
