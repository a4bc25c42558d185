// Stand-in for the Unity engine: Texture and Texture2D (real pixel storage, values kept at the format's precision).
using System;

namespace UnityEngine {
	/// <summary>
	/// Unlike Unity's Texture, this stub declares no height property; m_Height is read only inside
	/// Texture2D.
	/// </summary>
	public class Texture : Object {
		protected int m_Width;
		protected int m_Height;

		protected Texture() { }

		public virtual int width { get { return m_Width; } set { throw new NotSupportedException("Texture.width can't be set on this texture."); } }
		public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;
		public FilterMode filterMode { get; set; } = FilterMode.Bilinear;

		// Goes up by one on every Apply.
		public uint updateCount { get; protected set; }

		internal virtual long runtimeMemorySize { get { return 0; } }
	}

	public sealed class Texture2D : Texture {
		private TextureFormat m_Format;
		private int m_MipCount;
		private Color[] m_Pixels;
		private bool m_Readable = true;

		private Texture2D() { }

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }

		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear) {
			if (width <= 0 || height <= 0) throw new ArgumentException("Texture dimensions must be positive: " + width + "x" + height);
			m_Width = width;
			m_Height = height;
			m_Format = textureFormat;
			m_MipCount = mipChain ? 1 + (int)Math.Floor(Math.Log(Math.Max(width, height), 2)) : 1;
			// Starts cleared to zero in every channel the format keeps.
			m_Pixels = new Color[width * height];
			var clear = Quantize(new Color(0f, 0f, 0f, 0f));
			for (int i = 0; i < m_Pixels.Length; i++) m_Pixels[i] = clear;
		}

		private void CheckReadable() {
			if (!m_Readable) throw new InvalidOperationException("Texture '" + name + "' is not readable, the texture memory can not be accessed from scripts.");
			if (m_Format == TextureFormat.DXT1 || m_Format == TextureFormat.DXT5) throw new InvalidOperationException("Unsupported texture format - Texture2D pixels can't be accessed for " + m_Format);
		}

		// Coordinates outside the texture wrap or clamp by wrapMode, as in Unity.
		private int Wrap(int v, int size) {
			switch (wrapMode) {
				case TextureWrapMode.Clamp:
					return Math.Clamp(v, 0, size - 1);
				case TextureWrapMode.Mirror: {
					int period = size * 2;
					int m = ((v % period) + period) % period;
					return m < size ? m : period - 1 - m;
				}
				case TextureWrapMode.MirrorOnce: {
					int m = v < 0 ? -v - 1 : v;
					return Math.Clamp(m, 0, size - 1);
				}
				default:
					return ((v % size) + size) % size;
			}
		}

		private static float Q(float v, int levels) {
			v = Math.Clamp(v, 0f, 1f);
			return (float)Math.Round(v * levels, MidpointRounding.ToEven) / levels;
		}

		private static float H(float v) { return (float)(Half)v; }

		// The colour as the format stores it.
		private Color Quantize(Color c) {
			switch (m_Format) {
				case TextureFormat.Alpha8: return new Color(1f, 1f, 1f, Q(c.a, 255));
				case TextureFormat.R8: return new Color(Q(c.r, 255), 0f, 0f, 1f);
				case TextureFormat.R16: return new Color(Q(c.r, 65535), 0f, 0f, 1f);
				case TextureFormat.RG16: return new Color(Q(c.r, 255), Q(c.g, 255), 0f, 1f);
				case TextureFormat.RGB24: return new Color(Q(c.r, 255), Q(c.g, 255), Q(c.b, 255), 1f);
				case TextureFormat.RGB565: return new Color(Q(c.r, 31), Q(c.g, 63), Q(c.b, 31), 1f);
				case TextureFormat.ARGB4444:
				case TextureFormat.RGBA4444: return new Color(Q(c.r, 15), Q(c.g, 15), Q(c.b, 15), Q(c.a, 15));
				case TextureFormat.RHalf: return new Color(H(c.r), 0f, 0f, 1f);
				case TextureFormat.RGHalf: return new Color(H(c.r), H(c.g), 0f, 1f);
				case TextureFormat.RGBAHalf: return new Color(H(c.r), H(c.g), H(c.b), H(c.a));
				case TextureFormat.RFloat: return new Color(c.r, 0f, 0f, 1f);
				case TextureFormat.RGFloat: return new Color(c.r, c.g, 0f, 1f);
				case TextureFormat.RGBAFloat: return c;
				default: return new Color(Q(c.r, 255), Q(c.g, 255), Q(c.b, 255), Q(c.a, 255));
			}
		}

		public void SetPixel(int x, int y, Color color) {
			CheckReadable();
			m_Pixels[Wrap(y, m_Height) * m_Width + Wrap(x, m_Width)] = Quantize(color);
		}

		public Color GetPixel(int x, int y) {
			CheckReadable();
			return m_Pixels[Wrap(y, m_Height) * m_Width + Wrap(x, m_Width)];
		}

		// Row by row from the bottom-left, as in Unity.
		public Color[] GetPixels() {
			CheckReadable();
			return (Color[])m_Pixels.Clone();
		}

		// Uploads the pixels; makeNoLongerReadable drops the CPU copy.
		public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) {
			// updateMipmaps is ignored and no mip levels are built, whereas Unity's Apply
			// regenerates the mip chain from level 0 when it is true.
			if (!m_Readable) throw new InvalidOperationException("Texture '" + name + "' is not readable, Apply can not be called on it.");
			updateCount++;
			if (makeNoLongerReadable) m_Readable = false;
		}

		private int BitsPerPixel() {
			switch (m_Format) {
				case TextureFormat.Alpha8:
				case TextureFormat.R8:
				case TextureFormat.DXT5: return 8;
				case TextureFormat.DXT1: return 4;
				case TextureFormat.RG16:
				case TextureFormat.R16:
				case TextureFormat.RHalf:
				case TextureFormat.RGB565:
				case TextureFormat.ARGB4444:
				case TextureFormat.RGBA4444: return 16;
				case TextureFormat.RGB24: return 24;
				case TextureFormat.RGHalf:
				case TextureFormat.RFloat: return 32;
				case TextureFormat.RGBAHalf:
				case TextureFormat.RGFloat: return 64;
				case TextureFormat.RGBAFloat: return 128;
				default: return 32;
			}
		}

		// Bytes of every mip level (twice over while a readable CPU copy is kept).
		internal override long runtimeMemorySize {
			get {
				long bits = 0;
				int w = m_Width, h = m_Height;
				for (int i = 0; i < m_MipCount; i++) {
					bits += (long)w * h * BitsPerPixel();
					w = Math.Max(1, w / 2);
					h = Math.Max(1, h / 2);
				}
				long bytes = bits / 8;
				return m_Readable ? bytes * 2 : bytes;
			}
		}
	}
}
