// Stand-in for NGUI's BetterList<T> (NGUI stand-in: a plain replacement that lets the game's code run headless).
// A growable array with a public buffer and size; only the first size items count.
using System;
using System.Collections.Generic;

public class BetterList<T>
{
	public T[] buffer;
	public int size = 0;

	public T this[int i]
	{
		get { return buffer[i]; }
		set { buffer[i] = value; }
	}

	public IEnumerator<T> GetEnumerator()
	{
		for (int i = 0; i < size; ++i) yield return buffer[i];
	}

	void Grow()
	{
		T[] next = new T[buffer == null ? 32 : buffer.Length * 2];
		if (buffer != null && size > 0) Array.Copy(buffer, next, size);
		buffer = next;
	}

	public void Clear() { size = 0; }

	public void Release() { size = 0; buffer = null; }

	public void Add(T item)
	{
		if (buffer == null || size == buffer.Length) Grow();
		buffer[size++] = item;
	}

	// An index outside 0..size-1 (size itself included) appends.
	public void Insert(int index, T item)
	{
		if (index < 0 || index >= size)
		{
			Add(item);
			return;
		}
		if (size == buffer.Length) Grow();
		Array.Copy(buffer, index, buffer, index + 1, size - index);
		buffer[index] = item;
		++size;
	}

	public int IndexOf(T item)
	{
		EqualityComparer<T> eq = EqualityComparer<T>.Default;
		for (int i = 0; i < size; ++i)
			if (eq.Equals(buffer[i], item)) return i;
		return -1;
	}

	public bool Contains(T item) { return IndexOf(item) != -1; }

	public bool Remove(T item)
	{
		int i = IndexOf(item);
		if (i == -1) return false;
		RemoveAt(i);
		return true;
	}

	// Out of range is ignored.
	public void RemoveAt(int index)
	{
		if (index < 0 || index >= size) return;
		--size;
		Array.Copy(buffer, index + 1, buffer, index, size - index);
		buffer[size] = default(T);
	}

	// Trims the buffer to size and returns it: an empty list has no buffer, and gives null.
	public T[] ToArray()
	{
		if (size == 0)
			buffer = null;
		else if (size < buffer.Length)
		{
			T[] trimmed = new T[size];
			Array.Copy(buffer, trimmed, size);
			buffer = trimmed;
		}
		return buffer;
	}

	// Stable insertion sort: equal items keep their order.
	public void Sort(Comparison<T> comparer)
	{
		for (int i = 1; i < size; ++i)
		{
			T item = buffer[i];
			int j = i - 1;
			while (j >= 0 && comparer(buffer[j], item) > 0)
			{
				buffer[j + 1] = buffer[j];
				--j;
			}
			buffer[j + 1] = item;
		}
	}
}
