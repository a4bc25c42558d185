/*
 * Overlay view that prints all registered DebugMaps, one after another, from column 20, row 2. It
 * sets the maps active on entering and inactive on leaving, so their setters record values only
 * while this view is shown.
 */
using System.Collections.Generic;
using UnityEngine;

public class DebugViewDebugMap : DebugMenuSystem.IDebugView
{
	List<DebugMap> maps;
	MutableString mstr;

	#region View
	public string title       { get { return "UniDbg*";     } }
	public bool   isOverlay   { get { return true;    } }
	#endregion

	public DebugViewDebugMap()
	{
		this.maps = new List<DebugMap>( 4 );
		this.mstr = new MutableString( 2048 );
	}

	public void AddDebugMap( DebugMap map )
	{
		this.maps.Add( map );
	}

	#region View
	public void Render( Terminal terminal )
	{
		if( maps.Count > 0 )
		{
			mstr.Clear();
			for( int i = 0, e = maps.Count; i < e; i++ )
			{
				// All maps share one buffer, so an overflow in any map also replaces the text of
				// the maps before it.
				maps[i].OutputToMutableString( mstr );
				mstr.Add( "\n\n" );
			}

			terminal.SetColor( Terminal.Colors.Black, Terminal.Colors.White );
			terminal.PrintAt( 20, 2,  mstr );
		}
		else
		{	
			terminal.SetErrorColor();
			terminal.PrintAt( 20, 2, "No DebugMaps added." );
		}
	}

	public bool HandleEvent( DebugMenuSystem.InputEvent evt )
	{
		return evt != DebugMenuSystem.InputEvent.Cancel;
	}

	public void EnterView()
	{
		int count = this.maps.Count;
		for( int i = 0; i < count; i++ )
		{
			this.maps[i].isActive = true;
		}
	}

	public void ExitView()
	{
		int count = this.maps.Count;
		for( int i = 0; i < count; i++ )
		{
			this.maps[i].isActive = false;
		}
	}
	#endregion
}
