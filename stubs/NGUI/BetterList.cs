// Stand-in for NGUI's BetterList<T>: a growable array with a public buffer and size.
public class BetterList<T>
{
	public T[] buffer = new T[8];
	public int size;

	public T this[int i] { get => buffer[i]; set => buffer[i] = value; }
	public void Add(T item)
	{
		if (size == buffer.Length) System.Array.Resize(ref buffer, buffer.Length * 2);
		buffer[size++] = item;
	}
}
