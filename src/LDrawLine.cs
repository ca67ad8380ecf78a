/*
 * Holds a line's two vertices; inverting it does nothing.
 */
using UnityEngine;
using Studio.DataModel.LDraw;
using UnityEngine.Rendering;

public class LDrawLine : LDrawPrimitive {
	
	public LDrawLine() : base() {
		this.vertices = new Vector3[2];
	}

	public LDrawLine(LDrawLine original) : base (original) {

	}
	
	override public void invert() {}
}
