/*
 * Forwards drag start, drag and drag end messages received by this object to optional delegates,
 * passing the drag delta through and skipping any handler left null.
 */
using UnityEngine;

public class ActionPalette_DragEventListener:MonoBehaviour {
	public Vector2Delegate onDrag;
	public VoidDelegate onDragStart;
	public VoidDelegate onDragEnd;

	void OnDragStart() {
		if(onDragStart != null) {
			onDragStart();
		}
	}

	void OnDrag( Vector2 delta ) {
		if(onDrag != null) {
			onDrag( delta );
		}
	}

	void OnDragEnd() {
		if(onDragEnd != null) {
			onDragEnd();
		}
	}

	public delegate void Vector2Delegate( Vector2 delta );
	public delegate void VoidDelegate();
}
