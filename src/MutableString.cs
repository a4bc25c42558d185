using System;
using System.Globalization;
using UnityEngine;

/// <summary>
/// Fixed-capacity character buffer for building debug text without allocating. Every Add call is
/// all or nothing: when the text does not fit, nothing is added and false is returned.
/// </summary>
public class MutableString {
	private char[] chars;
	private int len;

	public int length {
		get {
			return len;
		}
	}

	public MutableString(int capacity) {
		chars = new char[capacity];
		len = 0;
	}

	public void Clear() {
		len = 0;
	}

	public char GetChar(int i) {
		if (i < 0 || i >= len) throw new IndexOutOfRangeException();
		return chars[i];
	}

	/// <summary>
	/// Appends and returns the same instance, so `ms += "text"` keeps the buffer; text that does
	/// not fit is dropped as with Add.
	/// </summary>
	public static MutableString operator +(MutableString ms, string s) {
		ms.Add(s);
		return ms;
	}

	/// <summary>
	/// A null string adds nothing and counts as fitting.
	/// </summary>
	public bool Add(string s) {
		if (s == null) return true;
		var n = s.Length;
		if (len + n > chars.Length) return false;
		s.CopyTo(0, chars, len, n);
		len += n;
		return true;
	}

	public bool AddString(string s) {
		return Add(s);
	}

	public bool AddMutableString(MutableString ms) {
		if (ms == null) return true;
		var n = ms.len;
		if (len + n > chars.Length) return false;
		Array.Copy(ms.chars, 0, chars, len, n);
		len += n;
		return true;
	}

	public bool AddChar(char c) {
		if (len + 1 > chars.Length) return false;
		chars[len++] = c;
		return true;
	}

	public bool AddInt(int value) {
		var negative = value < 0;
		// Works on the magnitude as a long so int.MinValue has a positive counterpart.
		var magnitude = negative ? -(long)value : value;
		var n = CountDigits((ulong)magnitude) + (negative ? 1 : 0);
		if (len + n > chars.Length) return false;
		if (negative) chars[len] = '-';
		WriteDigits((ulong)magnitude, len + n - 1);
		len += n;
		return true;
	}

	/// <summary>
	/// Writes value rounded to `decimals` places, the integer part (with its sign) right-aligned
	/// in at least `integerDigits` characters, so AddFloat(3.14159f, 4, 3) gives "   3.142" and
	/// every call with the same arguments lines up. Wider integer parts are written in full.
	/// </summary>
	public bool AddFloat(float value, int integerDigits, int decimals) {
		if (decimals < 0) decimals = 0;
		if (float.IsNaN(value)) return AddStringRightAligned("NaN", integerDigits + (decimals > 0 ? decimals + 1 : 0));
		if (float.IsInfinity(value)) return AddStringRightAligned(value > 0 ? "Inf" : "-Inf", integerDigits + (decimals > 0 ? decimals + 1 : 0));

		ulong scale = 1;
		for (var i = 0; i < decimals && i < 19; i++) scale *= 10;
		var scaled = Math.Round(Math.Abs((double)value) * scale, MidpointRounding.AwayFromZero);
		if (decimals > 18 || scaled >= 1e19) {
			// Beyond what a ulong holds; rare enough to go through the runtime formatter.
			var text = ((double)value).ToString("F" + decimals, CultureInfo.InvariantCulture);
			return AddStringRightAligned(text, integerDigits + (decimals > 0 ? decimals + 1 : 0));
		}

		var units = (ulong)scaled;
		var intPart = units / scale;
		var fracPart = units % scale;
		// A value that rounds to zero is written without a minus sign.
		var negative = value < 0 && units != 0;
		var intLen = CountDigits(intPart) + (negative ? 1 : 0);
		var pad = integerDigits > intLen ? integerDigits - intLen : 0;
		var n = pad + intLen + (decimals > 0 ? decimals + 1 : 0);
		if (len + n > chars.Length) return false;

		for (var i = 0; i < pad; i++) chars[len++] = ' ';
		if (negative) chars[len++] = '-';
		WriteDigits(intPart, len + CountDigits(intPart) - 1);
		len += CountDigits(intPart);
		if (decimals > 0) {
			chars[len++] = '.';
			// The fraction keeps its leading zeros: exactly `decimals` digits.
			for (var i = len + decimals - 1; i >= len; i--) {
				chars[i] = (char)('0' + (int)(fracPart % 10));
				fracPart /= 10;
			}
			len += decimals;
		}
		return true;
	}

	/// <summary>
	/// Written as Unity prints vectors, "(x, y)" with two decimals.
	/// </summary>
	public bool AddVector2(Vector2 v) {
		var start = len;
		if (AddChar('(') && AddFloat(v.x, 1, 2) && Add(", ") && AddFloat(v.y, 1, 2) && AddChar(')')) return true;
		len = start;
		return false;
	}

	public bool AddVector3(Vector3 v) {
		var start = len;
		if (AddChar('(') && AddFloat(v.x, 1, 2) && Add(", ") && AddFloat(v.y, 1, 2) && Add(", ") && AddFloat(v.z, 1, 2) && AddChar(')')) return true;
		len = start;
		return false;
	}

	/// <summary>
	/// The object's name, or ObjectUtils' null marker for a missing or destroyed object.
	/// </summary>
	public bool AddObject(UnityEngine.Object o) {
		return Add(ObjectUtils.ObjectName(o));
	}

	/// <summary>
	/// Appends s followed by spaces up to width; a longer s is written in full.
	/// </summary>
	public bool AddStringPadded(string s, int width) {
		var n = s == null ? 0 : s.Length;
		var pad = width > n ? width - n : 0;
		if (len + n + pad > chars.Length) return false;
		Add(s);
		for (var i = 0; i < pad; i++) chars[len++] = ' ';
		return true;
	}

	/// <summary>
	/// Appends exactly width characters: s cut to width, or padded with spaces.
	/// </summary>
	public bool AddStringFixed(string s, int width) {
		if (width < 0) width = 0;
		if (len + width > chars.Length) return false;
		var n = s == null ? 0 : Math.Min(s.Length, width);
		if (n > 0) s.CopyTo(0, chars, len, n);
		for (var i = n; i < width; i++) chars[len + i] = ' ';
		len += width;
		return true;
	}

	public override string ToString() {
		return new string(chars, 0, len);
	}

	private bool AddStringRightAligned(string s, int width) {
		var pad = width > s.Length ? width - s.Length : 0;
		if (len + pad + s.Length > chars.Length) return false;
		for (var i = 0; i < pad; i++) chars[len++] = ' ';
		return Add(s);
	}

	private static int CountDigits(ulong v) {
		var n = 1;
		while (v >= 10) {
			v /= 10;
			n++;
		}
		return n;
	}

	/// <summary>
	/// Writes the digits of v backwards, ending at index last.
	/// </summary>
	private void WriteDigits(ulong v, int last) {
		do {
			chars[last--] = (char)('0' + (int)(v % 10));
			v /= 10;
		} while (v != 0);
	}
}
