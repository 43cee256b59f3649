// Stand-in for NGUI's BetterList<T>: a growable array with a public buffer and size.
using System.Collections;
using System.Collections.Generic;

public class BetterList<T> : IEnumerable<T>
{
	public T[] buffer = new T[8];
	public int size;

	public T this[int i] { get => buffer[i]; set => buffer[i] = value; }
	public void Add(T item)
	{
		if (size == buffer.Length) System.Array.Resize(ref buffer, buffer.Length * 2);
		buffer[size++] = item;
	}
	public int IndexOf(T item) { for (int i = 0; i < size; i++) if (EqualityComparer<T>.Default.Equals(buffer[i], item)) return i; return -1; }
	public bool Contains(T item) => IndexOf(item) >= 0;
	public void RemoveAt(int index)
	{
		for (int i = index; i < size - 1; i++) buffer[i] = buffer[i + 1];
		buffer[--size] = default;
	}
	public bool Remove(T item) { int i = IndexOf(item); if (i < 0) return false; RemoveAt(i); return true; }
	public void Clear() { size = 0; buffer = new T[8]; }
	public T[] ToArray() { var a = new T[size]; System.Array.Copy(buffer, a, size); return a; }
	public IEnumerator<T> GetEnumerator() { for (int i = 0; i < size; i++) yield return buffer[i]; }
	IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
