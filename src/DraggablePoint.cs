/*
 * Inspector property attribute with one flag, localSpace, which defaults to false.
 */
using UnityEngine;

public class DraggablePoint : PropertyAttribute {
	public bool localSpace;

	public DraggablePoint() { localSpace = false; }
	public DraggablePoint(bool localSpace) {
		this.localSpace = localSpace;
	}
}
