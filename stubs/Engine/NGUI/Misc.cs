// Stand-in for NGUI's helpers: EventDelegate, BetterList<T>, UIAtlas, UIGrid and NGUITools.
using System.Collections.Generic;
using UnityEngine;

/// <summary>A callback kept in a list (onChange, onClick, onPress, onFinished).</summary>
public class EventDelegate
{
    public delegate void Callback();

    private readonly Callback mCallback;

    public EventDelegate(Callback call)
    {
        mCallback = call;
    }

    /// <summary>Runs the callback; false when there is none.</summary>
    public bool Execute()
    {
        if (mCallback == null)
            return false;
        mCallback();
        return true;
    }

    /// <summary>
    /// Runs every delegate in the list, in order. The callbacks may change the list: the ones present when
    /// the call began run, except those an earlier callback removed; ones added meanwhile wait for the next call.
    /// </summary>
    public static void Execute(List<EventDelegate> list)
    {
        if (list == null || list.Count == 0)
            return;
        EventDelegate[] snapshot = list.ToArray();
        foreach (EventDelegate del in snapshot)
        {
            if (del != null && list.Contains(del))
                del.Execute();
        }
    }
}

/// <summary>A growable list with a public buffer and size.</summary>
public class BetterList<T>
{
    public T[] buffer = new T[0];
    public int size = 0;

    public T this[int i]
    {
        get
        {
            if (i < 0 || i >= size)
                throw new System.IndexOutOfRangeException();
            return buffer[i];
        }
        set
        {
            if (i < 0 || i >= size)
                throw new System.IndexOutOfRangeException();
            buffer[i] = value;
        }
    }

    public void Add(T item)
    {
        if (size == buffer.Length)
            System.Array.Resize(ref buffer, System.Math.Max(8, buffer.Length * 2));
        buffer[size++] = item;
    }

    public IEnumerator<T> GetEnumerator()
    {
        for (int i = 0; i < size; i++)
            yield return buffer[i];
    }
}

/// <summary>A sprite atlas: only its sprite names (laid out by the scene).</summary>
public class UIAtlas : MonoBehaviour
{
    public List<string> spriteNames = new List<string>();

    public BetterList<string> GetListOfSprites()
    {
        BetterList<string> list = new BetterList<string>();
        foreach (string sprite in spriteNames)
            list.Add(sprite);
        return list;
    }
}

/// <summary>Lays out its children one under another, in child order.</summary>
public class UIGrid : MonoBehaviour
{
    private const float CellHeight = 200f;

    public void Reposition()
    {
        Transform t = transform;
        for (int i = 0; i < t.childCount; i++)
            t.GetChild(i).localPosition = new Vector3(0f, -i * CellHeight, 0f);
    }
}

/// <summary>Static NGUI helpers.</summary>
public static class NGUITools
{
    /// <summary>
    /// A copy of the prefab (children, components and their field values) under parent, keeping the
    /// prefab's name, at local position zero and scale one.
    /// </summary>
    public static GameObject AddChild(GameObject parent, GameObject prefab)
    {
        GameObject go = (GameObject)Object.Instantiate(prefab);
        go.name = prefab.name;
        Transform t = go.transform;
        t.parent = parent.transform;
        t.localPosition = Vector3.zero;
        t.localScale = Vector3.one;
        return go;
    }
}
