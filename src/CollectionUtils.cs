using System;

public static class CollectionUtils {
	/// <summary>
	/// Sorts the first count values in place and returns their median: the middle value, or the
	/// mean of the two middle ones for an even count. 0 when count is 0.
	/// </summary>
	public static float SortAndFindMedianFloat(float[] values, int count) {
		if (count <= 0) return 0f;
		Array.Sort(values, 0, count);
		var mid = count / 2;
		if ((count & 1) == 1) return values[mid];
		return (values[mid - 1] + values[mid]) * 0.5f;
	}
}
