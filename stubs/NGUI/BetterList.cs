// Stand-in for the NGUI asset's BetterList, written from the program's calls (UICamera.list.buffer): a list
// whose backing array is visible.
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Items fill the first size slots of buffer; Add doubles a full buffer, starting at 8, and Clear
/// only resets size.
/// </summary>
public class BetterList<T> : IEnumerable<T>
{
    public T[] buffer = new T[0];
    public int size;

    public T this[int i]
    {
        get => buffer[i];
        set => buffer[i] = value;
    }

    public void Add(T item)
    {
        if (size == buffer.Length) System.Array.Resize(ref buffer, size == 0 ? 8 : size * 2);
        buffer[size++] = item;
    }

    public bool Remove(T item)
    {
        var i = System.Array.IndexOf(buffer, item, 0, size);
        if (i < 0) return false;
        size--;
        System.Array.Copy(buffer, i + 1, buffer, i, size - i);
        buffer[size] = default;
        return true;
    }

    public void Clear() => size = 0;

    public IEnumerator<T> GetEnumerator()
    {
        for (var i = 0; i < size; i++) yield return buffer[i];
    }

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
