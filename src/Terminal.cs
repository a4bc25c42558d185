/*
 * Text-mode grid rendered as a mesh with one quad per character cell. Each cell is a packed uint
 * in buffer: the glyph code (char minus asciiOffset) in the low bits, foreground and background
 * palette indices above bit 8, and the dirty bit. The print methods write cells through
 * SetCharSafe, which sets the dirty bit only when a cell changes. Render, hooked to
 * endFrameRendering by Enable, rewrites the UVs of dirty cells and draws the mesh into the
 * viewport set by SetDimensions.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

public class Terminal {
	/// <summary>
	/// Used only by the debug UV fill, which insets each glyph corner by this amount in texture
	/// space.
	/// </summary>
	private const float fontTextureShrinkage = 0.002f;

	private int xTermChars;
	private int yTermChars;
	/// <summary>
	/// Size of one glyph as a fraction of the font texture: 1 / charsPerLine across and 1 / lines
	/// down.
	/// </summary>
	private float xSzChar;
	private float ySzChar;

	private bool isEnabled;
	private bool isDirty = true;
	private const uint dirtyMask = 1 << 30; // = 0100_0000_0000_0000_0000_0000_0000_0000 (30 bits)
	private uint[] buffer;

	private Mesh mesh;
	/// <summary>
	/// Packed as fg | bg &lt;&lt; 4. For example, SetColor(5, 2) stores 0x25, which is later
	/// shifted left by 8 into each cell.
	/// </summary>
	private uint color;
	private Matrix4x4 matrix;
	private int xoff;
	private int yoff;
	private Material mat;
	private List<Vector2> uvs;
	private CommandBuffer cmdBuf;
	private BitmapFontProperties fontProps;

	public int width {
		get {
			return xTermChars;
		}
	}
	public int height {
		get {
			return yTermChars;
		}
	}

	private const bool optimizationDirtyAny = true;
	private const bool optimizationDirtyBit = true;

	/// <summary>
	/// Cursor position after the last print, before xoff/yoff are applied.
	/// </summary>
	public int lastX, lastY;

	/// <summary>
	/// 4-bit palette indices in the usual 16-colour text-mode order.
	/// </summary>
	public static class Colors {
		public const uint Black = 0;
		public const uint Cyan = 3;
		public const uint LightGrey = 7;
		public const uint White = 15;
	}

	public Terminal(Material textMaterial, BitmapFontProperties fontProps, int xChars, int yChars) {
		this.fontProps = fontProps;
		xTermChars = xChars;
		yTermChars = yChars;
		xSzChar = 1f / fontProps.charsPerLine;
		ySzChar = 1f / fontProps.lines;
		// Reset runs before mat is assigned, so on this first call its material block is skipped;
		// the two SetVector calls below fill that gap.
		Reset();
		if (textMaterial != null) {
			mat = textMaterial;
			textMaterial.SetVector("charSize", new Vector4(xSzChar, ySzChar, 0, 0));
			textMaterial.SetVector("fontProps", new Vector2(fontProps.lines, fontProps.charsPerLine));
		}
	}

	public void Reset() {
		// A second Reset releases what the previous one made.
		cmdBuf?.Release();
		if (mesh != null) Object.Destroy(mesh);
		// The mesh must be rebuilt before UpdateTextMeshUVs, because RecreateMesh also creates the
		// uvs list that the update writes into.
		cmdBuf = new CommandBuffer();
		cmdBuf.name = "Debug Terminal";
		mesh = RecreateMesh();
		// A new buffer, filled by Clear with every dirty bit set, makes UpdateTextMeshUVs write
		// every cell.
		buffer = new uint[xTermChars * yTermChars];
		Clear(Colors.Black, Colors.LightGrey);
		UpdateTextMeshUVs();
		if (mat != null) {
			mat.SetVector("charSize", new Vector4(xSzChar, ySzChar, 0, 0));
			mat.SetVector("fontProps", new Vector2(fontProps.lines, fontProps.charsPerLine));
		}
	}

	/// <summary>
	/// Builds a quad in the unit square for each cell, row 0 at the top (vy = 1 − (y+1)/rows). Each
	/// quad has four vertices in the order bottom-left, bottom-right, top-left, top-right, and
	/// UpdateTextMeshUVs relies on that order.
	/// </summary>
	private Mesh RecreateMesh() {
		var vertices = new List<Vector3>();
		var triangles = new List<int>();
		uvs = new List<Vector2>();

		var vi = 0;

		var szx = 1f / xTermChars;
		var szy = 1f / yTermChars;
		for (var y = 0; y < yTermChars; y++) {
			var vy = 1f - (y + 1) * szy;

			for (var x = 0; x < xTermChars; x++) {
				var vx = x * szx;

				vertices.Add(new Vector3(vx, vy, 0));
				vertices.Add(new Vector3(vx + szx, vy, 0));
				vertices.Add(new Vector3(vx, vy + szy, 0));
				vertices.Add(new Vector3(vx + szx, vy + szy, 0));

				uvs.Add(new Vector2(0f, 0f));
				uvs.Add(new Vector2(xSzChar, 0f));
				uvs.Add(new Vector2(0f, ySzChar));
				uvs.Add(new Vector2(xSzChar, ySzChar));

				triangles.Add(vi);
				triangles.Add(vi + 2);
				triangles.Add(vi + 1);
				triangles.Add(vi + 2);
				triangles.Add(vi + 3);
				triangles.Add(vi + 1);

				vi += 4;
			}
		}
		var mesh = new Mesh();
		mesh.SetVertices(vertices);
		mesh.SetUVs(0, uvs);
		mesh.SetIndices(triangles, MeshTopology.Triangles, 0);
		return mesh;
	}

	public void Enable() {
		// The guard keeps Render from being subscribed twice.
		if (!isEnabled) {
			RenderPipelineManager.endFrameRendering += Render;
			isEnabled = true;
		}
	}

	public void Disable() {
		if (isEnabled) {
			RenderPipelineManager.endFrameRendering -= Render;
			isEnabled = false;
		}
	}

	public void Clear(uint colFG, uint colBG) {
		var col = colFG | (colBG << 4);
		// One packed value for a blank cell, reused for every cell.
		var init = (uint)(' ' - fontProps.asciiOffset) | (col << 8) | dirtyMask;
		for (var y = 0; y < yTermChars; y++) {
			for (var x = 0; x < xTermChars; x++) {
				buffer[y * xTermChars + x] = init;
			}
		}
		isDirty = true;
	}

	/// <summary>
	/// Unlike the print methods, coordinates are used as given, without xoff/yoff and without
	/// wrapping, so the box must lie inside the grid.
	/// </summary>
	public void DrawBox(int xOffset, int yOffset, int width, int height, uint colFG, uint colBG) {
		var col = colFG | (colBG << 4);
		var init = (uint)(' ' - fontProps.asciiOffset) | (col << 8) | dirtyMask;
		for (var y = yOffset; y < yOffset + height; y++) {
			for (var x = xOffset; x < xOffset + width; x++) {
				buffer[y * xTermChars + x] = init;
			}
		}
		isDirty = true;
	}

	public void SetOffset(int x, int y) {
		xoff = x;
		yoff = y;
	}

	public void SetColor(uint colFG, uint colBG) {
		color = colFG | (colBG << 4);
	}

	public void SetNormalColor() {
		SetColor(Colors.Black, Colors.LightGrey);
	}
	public void SetErrorColor() {
		SetColor(5, 2);
	}
	public void SetHelpColor() {
		SetColor(0, 6);
	}

	/// <summary>
	/// '\n' returns to posX, not column 0, and moves down one row. Reaching the right edge wraps
	/// the same way, and a NUL character ends the string early.
	/// </summary>
	public void PrintAt(int posX, int y, MutableString mstr) {
		var x = posX;
		for (int i = 0, len = mstr.length; i < len; i++) {
			var c = mstr.GetChar(i);
			if (c == '\n') {
				x = posX;
				y++;
			} else if (c == 0) {
				break;
			} else {
				SetCharSafe(x, y, c, color);
				x++;
				if (x >= xTermChars) {
					x = posX;
					y++;
				}
			}
		}
		lastX = x;
		lastY = y;
	}

	/// <summary>
	/// The columns fit is computed with colWidth + 2 but placed with colWidth + 1. For example, a
	/// width of 80 and colWidth 18 give 4 columns at offsets 0, 19, 38 and 57. Characters past
	/// colWidth on a line are dropped, and output stops once a column past the last would be
	/// started.
	/// </summary>
	public void PrintColumns(int posX, int posY, int colWidth, int colHeight, MutableString mstr) {
		var currentCol = 0;
		var maxColumns = xTermChars / (colWidth + 2);

		var charIn = 0;
		var rowIn = 0;
		var colOffset = 0;

		for (int i = 0, len = mstr.length; i < len; i++) {
			var c = mstr.GetChar(i);
			if (c == '\n') {
				charIn = 0;
				rowIn++;
				if (rowIn >= colHeight) {
					rowIn = 0;
					currentCol++;
					if (currentCol >= maxColumns) break;
					colOffset = currentCol * (colWidth + 1);
				}
			} else if (c == 0) {
				break;
			} else {
				if (charIn < colWidth) {
					SetCharSafe(posX + charIn + colOffset, posY + rowIn, c, color);
					charIn++;
				}
			}
		}
		lastX = posX + charIn + colOffset;
		lastY = posY + rowIn;
	}

	public void PrintAt(int posX, int y, string s) {
		var x = posX;
		for (int i = 0, len = s.Length; i < len; i++) {
			var c = s[i];
			if (c == '\n') {
				x = posX;
				y++;
			} else if (c == 0) {
				break;
			} else {
				SetCharSafe(x, y, c, color);
				x++;
				if (x >= xTermChars) {
					x = posX;
					y++;
				}
			}
		}
		lastX = x;
		lastY = y;
	}

	/// <summary>
	/// Maps the unit-square mesh to clip space with x' = 2·size·x + 2·offset − 1, both given as
	/// fractions of the screen. For example, offset 0 and size 1 fill the screen, while offset 0.25
	/// and size 0.5 span −0.5..0.5.
	/// </summary>
	public void SetDimensions(Vector2 offset_scr, Vector2 size_scr) {
		matrix.SetRow(0, new Vector4(2 * size_scr.x, 0, 0, -1 + offset_scr.x * 2));
		matrix.SetRow(1, new Vector4(0, 2 * size_scr.y, 0, -1 + offset_scr.y * 2));
		matrix.SetRow(2, new Vector4(0, 0,           1, 0));
		matrix.SetRow(3, new Vector4(0, 0,           0, 1));
	}

	public int GetCenteredOffset(int widthPart) {
		// Integer division: a width of 80 and a part 11 wide give 40 − 5 = 35.
		return (width / 2) - (widthPart / 2);
	}

	private void Render(ScriptableRenderContext context, Camera[] cameras) {
		if (mesh == null) {
			// Rebuilds the mesh if it has been destroyed since the last frame.
			mesh = RecreateMesh();
		}
		// Skipped if mesh creation failed (for that frame) or there is no text material.
		if (mesh == null || mat == null) {
			return;
		}
		if (isDirty) UpdateTextMeshUVs();
		mat.SetVector("charSize", new Vector4(xSzChar, ySzChar, 0, 0));
		mat.SetVector("fontProps", new Vector2(fontProps.lines, fontProps.charsPerLine));
		cmdBuf.Clear();
		// The mesh is drawn with matrix as the view and an identity projection, so matrix alone
		// places it in clip space.
		cmdBuf.SetViewProjectionMatrices(matrix, Matrix4x4.identity);
		cmdBuf.DrawMesh(mesh, Matrix4x4.identity, mat);
		context.ExecuteCommandBuffer(cmdBuf);
		context.Submit();
	}

	private void SetCharSafe(int x, int y, char c, uint col) {
		// Offsets are applied first, then MathUtils.ModWrap brings the coordinate back into the
		// grid's range.
		x = MathUtils.ModWrap(x + xoff, 0, xTermChars);
		y = MathUtils.ModWrap(y + yoff, 0, yTermChars);

		var idx = y * xTermChars + x;
		var code = (uint)(c - fontProps.asciiOffset);
		var val = code | (col << 8);
		// Only a real change marks the cell dirty, so reprinting the same text does not force UV
		// updates.
		if (val != buffer[idx]) {
			buffer[idx] = val | dirtyMask;
			isDirty = true;
		}
	}

	/// <summary>
	/// Walks cells in the same row-major order as RecreateMesh, four UVs per cell. UV x carries the
	/// glyph code and UV y the corner index 0–3, rather than texture coordinates. Clean cells only
	/// skip their four slots, and the whole list is still uploaded at the end.
	/// </summary>
	private void UpdateTextMeshUVs() {
		var idx = 0;
		var dataIdx = 0;
		var ymin = 0;
		var ymax = yTermChars - 1;
		var xmin = 0;
		var xmax = xTermChars - 1;
		for (var y = ymin; y <= ymax; y++) {
			for (int x = xmin; x <= xmax; x++) {
				var idX = buffer[dataIdx];
				if ((idX & dirtyMask) != 0) {
					// Clearing the dirty bit keeps it out of the stored glyph code and stops the
					// cell being rewritten next frame.
					idX &= ~dirtyMask;
					buffer[dataIdx] = idX;

					uvs[idx++] = new Vector2(idX, 0);
					uvs[idx++] = new Vector2(idX, 1);
					uvs[idx++] = new Vector2(idX, 2);
					uvs[idx++] = new Vector2(idX, 3);
				} else {
					idx += 4;
				}
				dataIdx++;
			}
		}
		mesh.SetUVs(0, uvs);
		isDirty = false;
	}

	/// <summary>
	/// Fills every cell with real atlas coordinates for glyph codes 16–25, repeating across each
	/// row. The atlas row is counted from the bottom.
	/// </summary>
	private void UpdateTextMeshUVsDebug() {
		var idx = 0;
		for (var y = 0; y < yTermChars; y++) {
			for (var x = 0; x < xTermChars; x++) {
				var idX = (x % 10) + 16; // '0'
				var idxX = idX % fontProps.charsPerLine;
				var idxY = fontProps.lines - 1 - (idX / fontProps.charsPerLine);

				var vx = (float)idxX / fontProps.charsPerLine;
				var vy = (float)idxY / fontProps.lines;

				uvs[idx++] = new Vector2(vx + fontTextureShrinkage, vy + fontTextureShrinkage);
				uvs[idx++] = new Vector2(vx + xSzChar - fontTextureShrinkage, vy + fontTextureShrinkage);
				uvs[idx++] = new Vector2(vx + fontTextureShrinkage, vy + ySzChar - fontTextureShrinkage);
				uvs[idx++] = new Vector2(vx + xSzChar - fontTextureShrinkage, vy + ySzChar - fontTextureShrinkage);
			}
		}
		mesh.SetUVs(0, uvs);
	}
}
