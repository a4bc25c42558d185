/*
 * Scrollable option list drawn on a Terminal. HandleEvent moves highlightedIdx and returns the
 * selected index or −1, and Render prints the options with the highlighted one in different
 * colors. Paging is on when pageSize > 0 and there are at least pageSize options; HandleEvent then
 * derives currentPage from the highlight, and Render shows only that page.
 */
using System.Collections.Generic;
using UnityEngine;

public class TerminalMenu {
	public int HighlightedIdx => highlightedIdx;

	private struct Option {
		public string text;
		/// <summary>
		/// Extra blank rows inserted above this option when rendering.
		/// </summary>
		public int space;

		public Option(string text, int space) {
			this.text = text;
			this.space = space;
		}
	}

	private int pageSize;

	/// <summary>
	/// Uses &gt;=, so exactly pageSize options already counts as paged.
	/// </summary>
	private bool HasPages => pageSize > 0 && options.Count >= pageSize;

	private int lastRenderedPage;
	private int currentPage;

	private string title;
	private List<Option> options = new();
	private int highlightedIdx;
	private bool showSelectedWhenInactive = true;

	public TerminalMenu(string title) : this(title, 0) { }

	public TerminalMenu(string title, int pageSize) {
		this.title = title;
		this.pageSize = pageSize;
	}

	public void AddOption(string name, int space = 0) {
		options.Add(new Option(name, space));
	}

	public void ShowSelectedWhenInactive(bool showSelectedWhenInactive) {
		this.showSelectedWhenInactive = showSelectedWhenInactive;
	}

	public void SetHighlightedIdx(int idx) {
		highlightedIdx = idx;
	}

	public int GetOptionSpace(int idx) {
		return options[idx].space;
	}

	public int HandleEvent(DebugMenuSystem.InputEvent evt) {
		var optionsCount = options.Count;
		var selectedIdx = -1;
		if (optionsCount > 0) {
			// Up and Down wrap around the list, while Left and Right jump 10 entries and stop at
			// the ends. With no options, every event is ignored and −1 is returned.
			switch (evt) {
				case DebugMenuSystem.InputEvent.Down:
					highlightedIdx = MathUtils.ModWrap(highlightedIdx + 1, 0, optionsCount);
					break;
				case DebugMenuSystem.InputEvent.Up:
					highlightedIdx = MathUtils.ModWrap(highlightedIdx - 1, 0, optionsCount);
					break;
				case DebugMenuSystem.InputEvent.Left:
					highlightedIdx = MathUtils.Clamp(highlightedIdx - 10, 0, optionsCount - 1);
					break;
				case DebugMenuSystem.InputEvent.Right:
					highlightedIdx = MathUtils.Clamp(highlightedIdx + 10, 0, optionsCount - 1);
					break;
				case DebugMenuSystem.InputEvent.Select:
					selectedIdx = highlightedIdx;
					break;
			}
		}

		if (HasPages) {
			currentPage = highlightedIdx / pageSize;
		}

		return selectedIdx;
	}

	public void Render(int x, int y, Terminal terminal, bool active) {
		// On a page change the whole terminal is cleared, not just the menu area, so the previous
		// page leaves nothing behind.
		if (HasPages && lastRenderedPage != currentPage) {
			terminal.Clear(Terminal.Colors.Black, Terminal.Colors.LightGrey);
			lastRenderedPage = currentPage;
		}

		// Options start two rows below y.
		var yy = y + 2;
		var show = showSelectedWhenInactive | active;

		var optionIndex = 0;
		var optionsCount = options.Count;
		if (HasPages) {
			optionIndex = currentPage * pageSize;
			// The upper bound can pass options.Count on the last page; the check in the loop skips
			// those indices.
			optionsCount = optionIndex + pageSize;
		}

		for (int i = optionIndex; i < optionsCount; i++) {
			if (currentPage > 0 && i >= options.Count) continue;
			var highlighted = highlightedIdx == i;
			if (highlighted && show) {
				if (active) {
					terminal.SetColor(5, 3);
				} else {
					terminal.SetColor(1, 0);
				}
			} else {
				terminal.SetColor(0, 1);
			}
			yy += options[i].space;
			if (highlighted && !active && show) {
				terminal.PrintAt(x, yy, "       ->");
			} else {
				terminal.PrintAt(x, yy, "      ");
			}
			// The text goes at the same x as the prefix printed just before it.
			terminal.PrintAt(x, yy++, options[i].text);
		}
		terminal.SetColor(0, 1);
	}

	public (int minOptions, int maxOptions) GetIndexLimits() {
		var minIndex = HasPages ? currentPage * pageSize : 0;
		// maxIndex is exclusive, and on the last page it can exceed options.Count.
		var maxIndex = HasPages ? minIndex + pageSize : options.Count;
		return (minIndex, maxIndex);
	}

	public void Reset() {
		// lastRenderedPage is left unchanged, so the next Render clears the terminal if it was on
		// another page.
		highlightedIdx = 0;
		currentPage = 0;
	}

	public void Clear() {
		options.Clear();
		Reset();
	}

	public string ToDebugString() {
		var str = "TerminalMenu:"
		          + $"\n  highlightedIdx={highlightedIdx}"
		          + $"\n  showSelectedWhenInactive={showSelectedWhenInactive}";
		return str;
	}
}
