using System;
using System.Collections.Generic;

/// <summary>
/// Array-backed list of values; data is the backing array itself, valid from 0 to count-1, and is
/// replaced by a larger one only when more than the capacity is added.
/// </summary>
public class ValuePool<T> where T : struct {
	public T[] data;

	private int size;

	public int count {
		get {
			return size;
		}
	}

	public ValuePool(int capacity) {
		data = new T[Math.Max(capacity, 1)];
	}

	public void Add(T item) {
		if (size == data.Length) Array.Resize(ref data, data.Length * 2);
		data[size++] = item;
	}

	/// <summary>
	/// Forgets the items without touching the array.
	/// </summary>
	public void Clear() {
		size = 0;
	}

	/// <summary>
	/// Sorts the used part of data in place; not stable.
	/// </summary>
	public void Sort_SLOW(Comparer<T> comparer) {
		Array.Sort(data, 0, size, comparer);
	}
}
