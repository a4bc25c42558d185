/*
 * Debug view that moves the player to Bookmark objects. In Normal mode a two-option menu either
 * refreshes a snapshot of the bookmarks or switches to JumpSelect. In JumpSelect, picking a list
 * entry hands that bookmark's position to the scene helper. List options are added in cache order,
 * so a list index is also a cache index.
 */
using UnityEngine;

public class DebugViewBookmarks : DebugMenuSystem.IDebugView
{
	public interface IBookmarkSceneHelper
    {
        void PlacePlayer( Vector3 pos );
    }

	enum Mode
	{
		Normal,
		JumpSelect,
	}

	Bookmark[]                bookmarkCache;
	TerminalMenu              menu;
	TerminalMenu              bookmarkList;
	
	IBookmarkSceneHelper sceneHelper;

	Mode mode;

	#region View
	public string title                        { get { return "BMarks"; } }
	public bool isOverlay                      { get { return false; } }
	#endregion

	public DebugViewBookmarks( IBookmarkSceneHelper sceneHelper )
	{
		this.sceneHelper = sceneHelper;
		this.menu = new TerminalMenu( "Menu" );
		menu.AddOption( "Refresh" );
		menu.AddOption( "Jump" );

		this.bookmarkList = new TerminalMenu( "Bookmarks" );
		bookmarkList.ShowSelectedWhenInactive( false );
	}

	public void RefreshCache()
	{
		CacheBookmarks();
	}

	#region View
	public bool HandleEvent( DebugMenuSystem.InputEvent evt )
	{
		bool keepOpen = true;

		switch ( mode )
		{
			case Mode.Normal:
				int result = menu.HandleEvent( evt );
				// 0 and 1 are the Refresh and Jump options, in the order the constructor added
				// them; any other result does nothing.
				switch ( result )
				{
					case 0:
						CacheBookmarks();
						break;
					case 1:
						this.mode = Mode.JumpSelect;
						break;
				}
				// Returning false on Cancel makes DebugMenuSystem close this view and go back to
				// the top menu.
				if ( evt == DebugMenuSystem.InputEvent.Cancel )
				{
					keepOpen = false;
				}
				break;


			case Mode.JumpSelect:
				if ( evt == DebugMenuSystem.InputEvent.Cancel )
				{
					this.mode = Mode.Normal;
				}
				else
				{
					int idx = bookmarkList.HandleEvent( evt );
					// Requires a refresh first: the index points into the cache, which is null
					// until CacheBookmarks runs. A bookmark destroyed since (its scene unloaded) is
					// skipped.
					if ( idx >= 0 && bookmarkCache[idx] != null )
					{
						var transf = bookmarkCache[idx].transform;
                        sceneHelper.PlacePlayer( transf.position );
					}
				}
				break;
		}
		return keepOpen;
	}

	public void Render( Terminal terminal )
	{
		menu.Render( 10, 0, terminal, ( mode == Mode.Normal ) );
		bookmarkList.Render( 20, 0, terminal, ( mode == Mode.JumpSelect ) );

		// After a refresh the cache is an array, possibly empty, so this hint shows only before
		// the first refresh.
		if ( bookmarkCache == null )
		{
			terminal.PrintAt( 20, 2, "No Bookmarks. Please select 'Refresh'." );
		}
	}

	private void CacheBookmarks()
	{
		// FindObjectsOfType returns only active objects, so bookmarks on inactive objects are left
		// out.
		this.bookmarkCache = Object.FindObjectsOfType<Bookmark>();
		bookmarkList.Clear();

		foreach ( var bookmark in bookmarkCache )
		{
			string name = bookmark.description;
			if ( string.IsNullOrEmpty( name ) )
			{
				name = bookmark.name;
			}
			bookmarkList.AddOption( name );
		}
	}

	public void EnterView()
	{
		// The cache and the list options are kept, so bookmarks found earlier remain after leaving
		// and re-entering.
		menu.Reset();	// return to main menu
		this.mode = Mode.Normal;
		bookmarkList.Reset();
    }

	public void ExitView() { }
	#endregion
}
