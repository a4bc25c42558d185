/*
 * Runs a debug menu on a Terminal that switches between registered views. Add registers each view
 * and its menu option at the same index; a selectedViewIdx of -1 means no view is chosen, and the
 * default view is shown with the top-level menu. Two flags say whether the full menu or an
 * overlay-only view is up, and Render and HandleEvent branch on them. SetTerminal must run before
 * Render, and SetDefaultView before the first change of selection, because leaving the -1 state
 * calls ExitView on the default view.
 */
using System.Collections.Generic;
using UnityEngine;

public class DebugMenuSystem
{
	TerminalMenu            menu;
	int                     selectedViewIdx = -1;
	List<IDebugView>        views;
	IDebugView              defaultView;

    bool                    isMenuOpen_;
    bool                    isOverlayOpen_;

	Terminal                term;

	string                  helpText;
	int                     helpOffset;

	MutableString           mstr;

	public bool isMenuOpen { get { return this.isMenuOpen_; } }
    public bool isOverlayOpen { get { return this.isOverlayOpen_; } }

	public DebugMenuSystem( string helpText )
	{
		this.helpText = helpText;
		this.menu = new TerminalMenu( "Debug Menu" );
		this.views = new List<IDebugView>();
		this.mstr = new MutableString( 256 );
	}

	public void SetTerminal( Terminal terminal )
	{
		this.term = terminal;
		// The help text's centered column is worked out once here, so helpText must be non-null by
		// this point.
		this.helpOffset = terminal.GetCenteredOffset( helpText.Length );
    }

	public Terminal GetTerminal()
	{
		return this.term;
	}

	public int Add( IDebugView view )
	{
		// The returned index is also the position of the menu option, because the view and its
		// option are appended together; HandleEvent passes the menu's result straight on as a view
		// index.
		int idx = this.views.Count;
		this.views.Add( view );
		this.menu.AddOption( view.title );
		return idx;
	}

	public void SetDefaultView( IDebugView view )
	{
		this.defaultView = view;
		EnterView( view );
	}

	public void FinishViews()
	{
	}

	public void SetSelectedView( int viewIdx )
	{
		// Selecting the current index again does nothing, so the view is not exited and
		// re-entered.
		bool isChanged = this.selectedViewIdx != viewIdx;
		if ( isChanged )
		{
			GetSelectedView().ExitView();

			this.selectedViewIdx = viewIdx;
			if ( viewIdx == -1 )
			{
				// return to the default view
				IDebugView view = this.defaultView;
				EnterView( view );
				this.isOverlayOpen_ = false;
			}
			else
			{
				// enter the selected view
				IDebugView view = this.views[viewIdx];
                // An overlay view drops the menu flag so that Render draws only the overlay; any
                // other view keeps the menu open around it.
                if ( view.isOverlay )
                {
                    EnterView( view );
                    this.isOverlayOpen_ = true;
					this.isMenuOpen_ = false;
                }
                else
                {
                    EnterView( view );
                    this.isOverlayOpen_ = false;
					this.isMenuOpen_ = true;
                }
			}
		}
	}

	public void OpenMenuSystem()
	{
        if ( isMenuOpen == false )
		{
            // Re-enter the default view when nothing is selected, so the terminal is cleared; from an
            // overlay, SetSelectedView runs its ExitView and enters the default view.
            if ( this.selectedViewIdx == -1 )
            {	
                EnterView( this.defaultView );
			}
			SetSelectedView( -1 );
            // These run after SetSelectedView, which clears only the overlay flag, so these lines
            // are what open the menu.
            this.isMenuOpen_ = true;
            this.isOverlayOpen_ = false;
        }
	}

	public void CloseMenuSystem()
	{
        if ( isMenuOpen || isOverlayOpen )
		{
            SetSelectedView( -1 );	// 	Esc always returns to the main View
			this.isMenuOpen_ = false;
            this.isOverlayOpen_ = false;
        }
	}

	public void Render()
	{
        if ( this.isMenuOpen_ )
        {
            term.SetColor( Terminal.Colors.Black, Terminal.Colors.Cyan );
            term.PrintAt( helpOffset, 0, helpText );

            if( selectedViewIdx == -1 )
            {
                term.SetColor( Terminal.Colors.Black, Terminal.Colors.White );
                menu.Render( 0, 0, term, true );
				// render the default view on the right
				if ( defaultView != null )
				{
					defaultView.Render( term );
				}
            }
            else
            {
                term.SetColor( Terminal.Colors.Black, Terminal.Colors.White );
                menu.Render( 0, 0, term, false );
                views[selectedViewIdx].Render( term );
            }
        }

		if( isOverlayOpen_ )
		{
			term.SetColor( Terminal.Colors.Black, Terminal.Colors.Cyan );
			term.PrintAt( this.helpOffset + 20, 0, 
				"F11 : Disable overlay, Esc/B : Metering Info (generates garbage)" );

			term.SetColor( Terminal.Colors.Black, Terminal.Colors.White );
			// The overlay flag is set only together with an index of 0 or more and is cleared when
			// the index returns to -1, so this index is valid here.
			views[selectedViewIdx].Render( term );
		}
	}

	public int GetSelectedViewIdx()
	{
		return this.selectedViewIdx;
	}

	public IDebugView GetSelectedView()
	{
		if ( selectedViewIdx == -1 )
		{
			return this.defaultView;
		}
		return this.views[selectedViewIdx];
	}

	private void ClearTerminal()
	{
		if ( term != null )
		{
			term.Clear( colBG: Terminal.Colors.Black, colFG: Terminal.Colors.LightGrey );
		}
	}

	private void EnterView( IDebugView view )
	{
		ClearTerminal();
		view.EnterView();
	}

	/// <summary>
	/// Handes passing _app-level_ events to specific menus.
	/// </summary>
	/// <param name="evt">Event, if any, that was triggered due to user input.</param>
	/// <returns></returns>
	public bool HandleEvent( InputEvent evt )
	{
		if ( ( isMenuOpen == false ) && ( isOverlayOpen == false ) )
			return false;

        // The result tells whether the menu system stays open; Cancel on the top menu reports
        // false but leaves the flags unchanged.
        bool wasOpened = true;

		if ( selectedViewIdx == -1 )
		{
			if(evt == InputEvent.Cancel )
			{
                wasOpened = false;
			}
			else
			{
				if ( evt == InputEvent.Left || evt == InputEvent.Right ) // Apply Left and right to the top level views. These views have sub-view (QuickHop, etc)
				{
					// Inside this branch selectedViewIdx is -1, so this test holds and Left and
					// Right go to the default view.
					if ( selectedViewIdx < 0 || selectedViewIdx >= views.Count )
					{
						if ( defaultView != null )
							defaultView.HandleEvent( evt );
					}
					else
					{
						views[selectedViewIdx].HandleEvent( evt );
					}
				}
				else
				{
					// Other events move the menu, and its result becomes the selection. For a
					// result of 2, SetSelectedView exits the current view and enters views[2], and
					// the lines below call its EnterView again. A view's EnterView must therefore
					// cope with running twice in a row.
					int menu_result = menu.HandleEvent( evt );
					this.SetSelectedView( menu_result );

					if ( selectedViewIdx < 0 || selectedViewIdx >= views.Count )
					{
						if ( defaultView != null )
							defaultView.EnterView();
					}
					else
					{
						views[selectedViewIdx].EnterView();
					}
				}
			}
		}
		else
		{
			// A selected view that returns false is closed, and the selection goes back to -1.
			// isOverlay is read before that change, because the index is -1 afterwards. A closed
			// overlay leaves both flags false and reports false; a closed menu view keeps the menu
			// open at the top level.
			if( ( views[selectedViewIdx].HandleEvent( evt ) == false ) )
			{
				bool isOverlay = views[selectedViewIdx].isOverlay;
				this.SetSelectedView( -1 );

                if ( isOverlay )
                {
                    wasOpened = false;
                }
			}
		}
		// Cleared as in EnterView, so the next Render shows only what the current view draws.
		ClearTerminal();
        return wasOpened;
	}

	public string ToDebugString()
	{
		string s = "DebugMenuSystem:";
		s += $"\n  {nameof( selectedViewIdx )}={selectedViewIdx}";
		s += $"\n  isOpen={isMenuOpen_}";
		s += $"\n  {nameof( isOverlayOpen )}={isOverlayOpen_}";
		s += menu.ToDebugString();
		return s;
	}

	/// <summary>
	/// A view returns false from HandleEvent to be closed, and isOverlay decides whether the menu
	/// is hidden while the view is up.
	/// </summary>
	public interface IDebugView
	{
		string title { get; }
		bool isOverlay { get; }
		void Render( Terminal terminal );
		void EnterView();
		void ExitView();
		bool HandleEvent( InputEvent evt );
	}

	public enum InputEvent
	{
		None,
		Down,
		Up,
		Left,
		Right,
		Cancel,
		Select
	}
}
