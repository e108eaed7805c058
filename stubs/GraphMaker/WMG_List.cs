// Stand-in for Graph Maker (WMG_*, chart components for Unity UI), written from this project's calls.
using System.Collections.Generic;

/// <summary>A list whose contents a graph reads on Refresh.</summary>
public class WMG_List<T>
{
    /// <summary>The items.</summary>
    public List<T> list { get; } = new List<T>();

    /// <summary>Number of items.</summary>
    public int Count => list.Count;

    /// <summary>Item at an index.</summary>
    public T this[int index]
    {
        get => list[index];
        set => list[index] = value;
    }

    /// <summary>Replaces the items.</summary>
    public void SetList(IEnumerable<T> items)
    {
        list.Clear();
        if (items != null) list.AddRange(items);
    }

    /// <summary>Adds an item.</summary>
    public void Add(T item)
    {
        list.Add(item);
    }

    /// <summary>Removes all items.</summary>
    public void Clear()
    {
        list.Clear();
    }
}
