using System;

/// <summary>
/// Fixed-capacity string-keyed map kept in two parallel arrays; entry i is keys[i] with values[i],
/// for i below count. Entries keep the order they were added in and are never removed. Plain
/// public fields, so JsonUtility saves and loads it.
/// </summary>
[Serializable]
public class DictionaryNoAllocStringKey<T> {
	public string[] keys;
	public T[] values;
	public int count;

	public DictionaryNoAllocStringKey(int capacity) {
		keys = new string[capacity];
		values = new T[capacity];
		count = 0;
	}

	public bool Contains(string key) {
		return GetIndex(key) >= 0;
	}

	/// <summary>
	/// Linear search by ordinal string equality; -1 when the key is absent.
	/// </summary>
	public int GetIndex(string key) {
		for (var i = 0; i < count; i++) {
			if (string.Equals(keys[i], key, StringComparison.Ordinal)) return i;
		}
		return -1;
	}

	/// <summary>
	/// Returns false, adding nothing, when the key is already present or every slot is taken.
	/// </summary>
	public bool TryAdd(string key, T value) {
		if (count >= keys.Length || count >= values.Length || Contains(key)) return false;
		keys[count] = key;
		values[count] = value;
		count++;
		return true;
	}
}
