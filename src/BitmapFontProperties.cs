/*
 * Plain data, four ints and an unsigned offset stored as given; sequential layout with Pack = 1
 * places the five 4-byte fields back to back in 20 bytes with no padding.
 */
using System;
using System.Runtime.InteropServices;

[StructLayout( LayoutKind.Sequential, Pack = 1 )]
public struct BitmapFontProperties
{
	public Int32 widthChar;
	public Int32 heightChar;
	public Int32 charsPerLine;
	public Int32 lines;
	public UInt32 asciiOffset;

	public BitmapFontProperties( int widthChar, int heightChar, int charsPerLine, int lines, uint asciiOffset )
	{
		this.widthChar = widthChar;
		this.heightChar = heightChar;
		this.charsPerLine = charsPerLine;
		this.lines = lines;
		this.asciiOffset = asciiOffset;
	}
}
