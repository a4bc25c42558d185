/*
 * Runs metric recorders through whole recording windows, then checks the per-window statistics,
 * the text dump into a MutableString and a JSON save and reload. Keys get indexes in first-request
 * order and each key has its own recorder, whose window closes after window-size Record calls; so
 * every expected window follows directly from the recorded sequence. MutableString is tested
 * against its fixed capacity, where each add either fits or is refused.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

public class MetricsTests : EngineTest
{
	[Fact]
	public void CollectionRecordsWindowsPrintsAndSurvivesSaveLoad()
	{
		var c = new MetricRecorderCollection( 4, 3, "run1" );
		int fps = c.GetKeyIdx( "fps" ), mem = c.GetKeyIdx( "mem" );
		// Asking for fps a second time returns its existing index 0, and idle gets 2 without ever
		// recording anything.
		Assert.Equal( (0, 1, 0, 2), (fps, mem, c.GetKeyIdx( "fps" ), c.GetKeyIdx( "idle" )) );
		foreach ( var v in new[] { 5f, 1, 3, 9, 2, 8, 4, 2 } )
		{
			Engine.RunFrame();
			c.GetRecorder( fps ).Record( v );
			c.GetRecorder( mem ).Record( v * 10 );
		}
		c.AddLabel( 1, "boot" );
		c.AddLabelIfIdChanged( 2, 7, "menu" );	// after a plain label: added
		c.AddLabelIfIdChanged( 3, 7, "menu again" );	// same id: skipped
		c.AddLabelIfIdChanged( 4, 8, "game" );
		c.SetGlobalWindowStats( 4, new Vector3( 1, 2, 3 ) );
		c.SetGlobalWindowStats( 8, new Vector3( 4, 5, 6 ) );

		var w = c.GetRecorder( fps ).GetMetrics();
		// Window 1 is 5, 1, 3, 9: the median is the mean of the middle pair 3 and 5, and frame 4
		// is the frame of the window's last Record.
		Assert.Equal( (1f, 9f, 4.5f, 4f, 4), (w[0].min, w[0].max, w[0].avg, w[0].median, w[0].frame) );
		// Window 2 is 2, 8, 4, 2, which sorts to 2, 2, 4, 8, so the median is (2 + 4) / 2 = 3.
		Assert.Equal( (2f, 8f, 4f, 3f, 8), (w[1].min, w[1].max, w[1].avg, w[1].median, w[1].frame) );
		var s = new MutableString( 1024 );
		c.ToDebugString( s );
		// Only the newest window of each key is printed, with the key padded to 32 characters;
		// idle has no window and prints <null>.
		Assert.Equal( "MetricRecorderCollection\n window size: 4 frames. Recorded windows: 2"
			+ "\n\nfps" + new string( ' ', 29 ) + "\n min/max:  2.000/  8.000\n average:  4.000\n median :  3.000\n frame  :8"
			+ "\n\nmem" + new string( ' ', 29 ) + "\n min/max: 20.000/ 80.000\n average: 40.000\n median : 30.000\n frame  :8"
			+ "\n\nidle" + new string( ' ', 28 ) + "\n <null>", s.ToString() );

		// Unique temporary paths; the finally block deletes both files even when an assert fails.
		string a = Path.Combine( Path.GetTempPath(), Guid.NewGuid() + ".json" ), b = a + "2";
		try
		{
			c.SaveJSON( a );
			var loaded = MetricRecorderCollection.LoadJSON( a );
			Assert.Equal( new[] { "fps", "mem", "idle" }, loaded.GetKeys() );
			Assert.Equal( (2, "run1"), (loaded.windowCount, loaded.infoString) );
			var lw = loaded.GetRecorder( 1 ).GetMetrics();
			Assert.Equal( (20f, 80f, 40f, 30f, 8), (lw[1].min, lw[1].max, lw[1].avg, lw[1].median, lw[1].frame) );
			Assert.Equal( new[] { "boot -1 1", "menu 7 2", "game 8 4" },
				loaded.GetLabelsEditor().Select( l => $"{l.label} {l.labelId} {l.frame}" ) );
			// Saved again, the loaded copy gives the same JSON (but windowCount: its recorders restart).
			loaded.SaveJSON( b );
			JObject ja = JObject.Parse( File.ReadAllText( a ) ), jb = JObject.Parse( File.ReadAllText( b ) );
			Assert.Equal( 5f, (float)ja["globalWindowStats"][1]["playerPos"]["y"] );
			ja.Remove( "windowCount" );
			jb.Remove( "windowCount" );
			Assert.True( JToken.DeepEquals( ja, jb ) );
		}
		finally
		{
			File.Delete( a );
			File.Delete( b );
		}
	}

	[Fact]
	public void KeysStopAtCapacityAndFullRecorderOverwritesLastSlot()
	{
		var c = new MetricRecorderCollection( 2, 3, "" );
		for ( int i = 0; i < 32; i++ )
			Assert.Equal( i, c.GetKeyIdx( "k" + i ) );
		// The 33rd key is refused with -1, while keys already held still resolve.
		Assert.Equal( -1, c.GetKeyIdx( "k32" ) );
		Assert.Equal( 31, c.GetKeyIdx( "k31" ) );
		// Labels stop at 256 too, through either call.
		for ( int i = 0; i < 257; i++ )
			c.AddLabel( i, "l" + i );
		c.AddLabelIfIdChanged( 300, 1, "past" );
		Assert.Equal( (256, "l255"), (c.GetLabelsEditor().Count, c.GetLabelsEditor()[255].label) );

		var r = c.GetRecorder( 0 );	// window size 2, three slots
		Assert.Null( r.GetNewestMetrics() );
		for ( int i = 1; i <= 5; i++ )
		{
			r.Record( i );
			r.Record( -i );
		}
		// Five windows in three slots: the first two stay, the last slot holds the latest.
		Assert.Equal( new[] { -1f, -2f, -5f }, r.GetMetrics().Select( m => m.min ) );
		Assert.Equal( -5f, r.GetNewestMetrics().min );	// the newest is in the last slot
		// The global extremes cover every recorded value, including the overwritten windows.
		Assert.Equal( (-5f, 5f), (r.globalMin, r.globalMax) );
		var s = new MutableString( 256 );
		c.ToDebugString( s );
		Assert.StartsWith( "MetricRecorderCollection\n window size: 2 frames. Recorded windows: 3\n", s.ToString() );	// all three slots
		var one = new MetricRecorder( 2, 1 );	// one slot: full after the first window
		one.Record( 3 );
		one.Record( 5 );
		// (3 + 5) / 2 = 4.
		Assert.Equal( 4f, one.GetNewestMetrics()?.avg );
	}

	[Fact]
	public void MutableStringRefusesWhatDoesNotFit()
	{
		var ms = new MutableString( 8 );
		Assert.True( ms.AddFloat( -12.3456f, 4, 3 ) );
		Assert.False( ms.AddChar( 'x' ) );
		// The integer part is padded to width 4 including the sign, then three rounded decimals
		// follow: ' -12' plus '.346' fills all 8 characters.
		Assert.Equal( " -12.346", ms.ToString() );
		ms.Clear();
		Assert.True( ms.AddFloat( -0.0004f, 1, 3 ) );	// rounds to zero: no sign
		Assert.False( ms.AddVector2( Vector2.zero ) );	// partly written, then taken back
		// Each of these calls needs at least 4 characters, more than the 3 left after '0.000', and
		// is refused without writing.
		Assert.False( ms.AddStringPadded( "ab", 4 ) );
		Assert.False( ms.AddInt( -100 ) );
		Assert.False( ms.Add( "abcd" ) );
		// The fixed width cuts the text to exactly 3 characters, which fills the buffer.
		Assert.True( ms.AddStringFixed( "abcdef", 3 ) );
		Assert.Equal( "0.000abc", ms.ToString() );
		ms.Clear();
		// A pad width smaller than the text does not cut it, and Add(null) adds nothing yet
		// returns true.
		Assert.True( ms.AddStringPadded( "long key", 3 ) && ms.Add( null ) );	// written in full
		Assert.Equal( "long key", ms.ToString() );
		var big = new MutableString( 11 );
		// int.MinValue, whose negation does not fit in an int, still prints in full in exactly 11
		// characters.
		Assert.True( big.AddInt( int.MinValue ) );
		Assert.Equal( "-2147483648", big.ToString() );
	}
}
