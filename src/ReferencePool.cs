using System;

/// <summary>
/// Array-backed list of references, preallocated to its capacity; it grows by doubling only when
/// more than that is added. Indices are 0 to count-1 and keep insertion order.
/// </summary>
public class ReferencePool<T> where T : class {
	private T[] data;
	private int size;

	public int count {
		get {
			return size;
		}
	}

	public ReferencePool(int capacity) {
		data = new T[Math.Max(capacity, 1)];
	}

	public void Add(T item) {
		if (size == data.Length) Array.Resize(ref data, data.Length * 2);
		data[size++] = item;
	}

	/// <summary>
	/// Removes the first slot holding this very reference; later items move down one index.
	/// Returns false when it is not in the pool.
	/// </summary>
	public bool Remove(T item) {
		for (var i = 0; i < size; i++) {
			if (ReferenceEquals(data[i], item)) {
				size--;
				Array.Copy(data, i + 1, data, i, size - i);
				data[size] = null;
				return true;
			}
		}
		return false;
	}

	public T Get(int i) {
		if (i < 0 || i >= size) throw new IndexOutOfRangeException();
		return data[i];
	}
}
