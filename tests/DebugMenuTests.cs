using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;
using Xunit;
using Evt = DebugMenuSystem.InputEvent;

public class DebugMenuTests : EngineTest
{
	const int W = 80, H = 14;
	static readonly BitmapFontProperties Font = new BitmapFontProperties( 8, 8, 16, 16, 32 );

	class Helper : DebugViewBookmarks.IBookmarkSceneHelper
	{
		public List<Vector3> placed = new List<Vector3>();
		public void PlacePlayer( Vector3 pos ) { placed.Add( pos ); }
	}

	class Probe : DebugMenuSystem.IDebugView
	{
		public List<Evt> got = new List<Evt>();
		public int entered, exited;
		public string title => "Probe";
		public bool isOverlay => false;
		public void Render( Terminal t ) { }
		public void EnterView() { entered++; }
		public void ExitView() { exited++; }
		public bool HandleEvent( Evt e ) { got.Add( e ); return true; }
	}

	static Terminal NewTerminal( int height = H )
	{
		var term = new Terminal( new Material( Shader.Create( "Debug/Terminal" ) ), Font, W, height );
		term.Enable();
		return term;
	}

	// Plays a frame and reads back the terminal's draws: the text comes from the drawn mesh's UVs,
	// decoded as the shader does (cell value in x, glyph code in bits 0-7).
	static string[] Frame( int height = H )
	{
		Engine.RunFrame();
		var draws = RenderLog.executed.Where( e => e.name == "Debug Terminal" ).ToList();
		Assert.Single( draws );
		var mesh = draws[0].commands.Single( c => c.type == RenderCommandType.DrawMesh ).mesh;
		var uv = mesh.uv;
		return Enumerable.Range( 0, height ).Select( y => new string( Enumerable.Range( 0, W )
			.Select( x => (char)( ( (uint)uv[( y * W + x ) * 4].x & 0xFF ) + Font.asciiOffset ) ).ToArray() ) ).ToArray();
	}

	static Bookmark Mark( string name, Vector3 pos, string description )
	{
		var go = new GameObject( name );
		go.transform.position = pos;
		var b = go.AddComponent<Bookmark>();
		b.description = description;
		return b;
	}

	[Fact]
	public void MenuSessionOpensBookmarksViewAndJumps()
	{
		Mark( "CaveMarker", new Vector3( 1, 2, 3 ), "Cave" );
		Mark( "Peak", new Vector3( 4, 5, 6 ), null );
		Mark( "Hidden", new Vector3( 7, 8, 9 ), "Hidden" ).gameObject.SetActive( false );
		var helper = new Helper();
		var sys = new DebugMenuSystem( "Esc: close" );
		sys.SetTerminal( NewTerminal() );
		var bookmarks = new DebugViewBookmarks( helper );
		sys.Add( bookmarks );
		sys.Add( new DebugViewDebugMap() );
		sys.SetDefaultView( new Probe() );

		Assert.False( sys.HandleEvent( Evt.Select ) );	// closed: the caller keeps the input
		sys.OpenMenuSystem();
		Assert.True( sys.HandleEvent( Evt.Select ) );
		Assert.Same( bookmarks, sys.GetSelectedView() );
		sys.Render();
		var rows = Frame();
		Assert.Equal( "Esc: close", rows[0].Substring( 35, 10 ) );
		Assert.Equal( "BMarks -> Refresh   No Bookmarks. Please select 'Refresh'.", rows[2].TrimEnd() );
		Assert.Equal( "UniDbg*   Jump", rows[3].TrimEnd() );

		// Refresh, then Jump; Down twice wraps over the two active bookmarks.
		foreach ( var e in new[] { Evt.Select, Evt.Down, Evt.Select, Evt.Down, Evt.Select, Evt.Down, Evt.Select } )
			Assert.True( sys.HandleEvent( e ) );
		Assert.Equal( new[] { new Vector3( 4, 5, 6 ), new Vector3( 1, 2, 3 ) }, helper.placed );
		sys.Render();
		rows = Frame();
		Assert.Equal( "BMarks -> Refresh   Cave", rows[2].TrimEnd() );	// the old message is gone
		Assert.Equal( "Jump   -> Peak", rows[3].Substring( 10, 14 ) );

		// Cancel leaves jump mode, then the view; the menu stays open at the top level.
		Assert.True( sys.HandleEvent( Evt.Cancel ) );
		Assert.Same( bookmarks, sys.GetSelectedView() );
		Assert.True( sys.HandleEvent( Evt.Cancel ) );
		Assert.Equal( -1, sys.GetSelectedViewIdx() );
		Assert.True( sys.isMenuOpen );
	}

	[Fact]
	public void OverlayPrintsDebugMapsAndCancelClosesEverything()
	{
		var probe = new Probe();
		var sys = new DebugMenuSystem( "Esc: close" );
		sys.SetTerminal( NewTerminal() );
		sys.Add( new DebugViewBookmarks( new Helper() ) );
		var view = new DebugViewDebugMap();
		var map = new DebugMap( "Stats", false );
		view.AddDebugMap( map );
		sys.Add( view );
		sys.SetDefaultView( probe );
		map.SetValueInt( "early", 1 );	// ignored: not shown yet

		sys.OpenMenuSystem();
		Assert.True( sys.HandleEvent( Evt.Left ) );	// Left/Right at the top go to the default view
		Assert.Equal( new[] { Evt.Left }, probe.got );
		sys.HandleEvent( Evt.Down );
		Assert.True( sys.HandleEvent( Evt.Select ) );
		Assert.True( sys.isOverlayOpen );
		Assert.False( sys.isMenuOpen );
		Assert.Equal( 1, probe.exited );
		map.SetValueInt( "fps", 1 );
		map.SetValueVector3( "pos", new Vector3( 1, -2.5f, 0 ) );
		map.SetValueFloat( "fps", 59.94f );	// replaces the value, keeps the line
		map.SetValueBool( "on", true );
		sys.Render();
		var rows = Frame();
		Assert.Equal( "Stats", rows[2].Substring( 20, 30 ).TrimEnd() );	// the overlay help wraps in at 55
		Assert.Equal( " fps" + new string( ' ', 29 ) + ":   59.940", rows[3].Substring( 20 ).TrimEnd() );
		Assert.Equal( " pos" + new string( ' ', 29 ) + ": (1.00, -2.50, 0.00)", rows[4].Substring( 20 ).TrimEnd() );
		Assert.Equal( " on" + new string( ' ', 30 ) + ": true", rows[5].Substring( 20 ).TrimEnd() );

		// More than the view's 2048 characters: the text becomes the error line.
		for ( int i = 0; i < 4; i++ )
			map.SetValueStr( "long" + i, new string( 'x', 500 ) );
		sys.Render();
		Assert.Equal( "MutableString OVERFLOW ERROR", Frame()[2].Substring( 20, 28 ) );

		Assert.True( sys.HandleEvent( Evt.Select ) );	// other input keeps the overlay
		Assert.False( sys.HandleEvent( Evt.Cancel ) );
		Assert.False( sys.isOverlayOpen || sys.isMenuOpen );
		Assert.Equal( -1, sys.GetSelectedViewIdx() );
		Assert.False( map.isActive );

		sys.OpenMenuSystem();
		sys.HandleEvent( Evt.Select );	// the overlay again; opening the menu over it leaves it
		sys.OpenMenuSystem();
		Assert.Equal( (-1, false, false), (sys.GetSelectedViewIdx(), sys.isOverlayOpen, map.isActive) );

		// CloseMenuSystem from a menu view returns to the default view.
		sys.OpenMenuSystem();
		sys.HandleEvent( Evt.Up );
		sys.HandleEvent( Evt.Select );
		Assert.Equal( 0, sys.GetSelectedViewIdx() );
		int entered = probe.entered;
		sys.CloseMenuSystem();
		Assert.Equal( -1, sys.GetSelectedViewIdx() );
		Assert.False( sys.isMenuOpen );
		Assert.Equal( entered + 1, probe.entered );
	}

	[Fact]
	public void TerminalPacksCellsAndDrawsOnlyWhileEnabled()
	{
		var term = NewTerminal( 4 );
		term.Enable();	// a second Enable must not draw twice
		term.SetColor( 5, 3 );
		term.PrintAt( -1, 0, "AB" );	// off the left edge: wraps to the other side
		term.PrintAt( 78, 1, "xyz" );	// runs off the right edge: back to posX on the next row
		Engine.RunFrame();
		var cmds = RenderLog.executed.Single( e => e.name == "Debug Terminal" ).commands;
		var mesh = cmds.Single( c => c.type == RenderCommandType.DrawMesh ).mesh;
		var uv = mesh.uv;
		Assert.Equal( W * 4 * 4, uv.Length );
		Assert.Equal( ( 'B' - 32u ) | 0x3500u, (uint)uv[0].x );
		Assert.Equal( new[] { 0f, 1, 2, 3 }, uv.Skip( 4 * 79 ).Take( 4 ).Select( v => v.y ) );
		Assert.Equal( 'A' - 32u, (uint)uv[4 * 79].x & 0xFF );
		Assert.Equal( 'x' - 32u, (uint)uv[4 * ( W + 78 )].x & 0xFF );
		Assert.Equal( 'y' - 32u, (uint)uv[4 * ( W + 79 )].x & 0xFF );
		Assert.Equal( 'z' - 32u, (uint)uv[4 * ( 2 * W + 78 )].x & 0xFF );
		Assert.Equal( RenderCommandType.SetViewProjectionMatrices, cmds[0].type );

		term.Disable();
		Engine.RunFrame();
		Assert.Empty( RenderLog.executed );

		// Without a text material nothing is drawn, and rendering does not throw.
		new Terminal( null, Font, W, 4 ).Enable();
		Engine.RunFrame();
		Assert.Empty( RenderLog.executed );
		Assert.DoesNotContain( Debug.Logged, l => l.type == LogType.Exception );
	}

	[Fact]
	public void TerminalMenuPagesAndClampsLeftRight()
	{
		var term = NewTerminal();
		var menu = new TerminalMenu( "List", 10 );
		for ( int i = 0; i < 25; i++ )
			menu.AddOption( "Opt" + i );
		menu.Render( 0, 0, term, true );
		Assert.Equal( "Opt9", Frame()[11].Trim() );

		Assert.Equal( -1, menu.HandleEvent( Evt.Right ) );
		menu.HandleEvent( Evt.Right );
		Assert.Equal( 20, menu.HighlightedIdx );
		Assert.Equal( (20, 30), menu.GetIndexLimits() );
		menu.Render( 0, 0, term, true );
		var rows = Frame();
		Assert.Equal( "Opt24", rows[6].Trim() );
		Assert.Equal( "", rows[7].Trim() );	// page change cleared the old rows
		menu.HandleEvent( Evt.Right );
		Assert.Equal( 24, menu.HighlightedIdx );	// clamped at the end
		menu.HandleEvent( Evt.Down );
		Assert.Equal( 0, menu.HighlightedIdx );	// Down wraps
		menu.HandleEvent( Evt.Left );
		Assert.Equal( 0, menu.HighlightedIdx );	// clamped at the start
		menu.HandleEvent( Evt.Up );
		Assert.Equal( 24, menu.HandleEvent( Evt.Select ) );
		menu.Reset();	// back to the first page, redrawn at the next Render
		menu.Render( 0, 0, term, true );
		rows = Frame();
		Assert.Equal( ("Opt0", "Opt9"), (rows[2].Trim(), rows[11].Trim()) );

		var few = new TerminalMenu( "Few", 10 );
		few.AddOption( "a" );
		few.AddOption( "b" );
		few.HandleEvent( Evt.Right );
		Assert.Equal( 1, few.HighlightedIdx );
		Assert.Equal( (0, 2), few.GetIndexLimits() );	// fewer than a page: no paging
	}
}
