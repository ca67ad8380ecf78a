using UnityEngine;
using Studio.DataModel.LDraw;
using UnityEngine.Rendering;

/// <summary>
/// Holds the line's two end points and its two control points; inverting it does nothing.
/// </summary>
public class LDrawConditionalLine : LDrawPrimitive {
	
	public LDrawConditionalLine() : base() {
		this.vertices = new Vector3[4];
	}

	public LDrawConditionalLine(LDrawConditionalLine original) : base(original) {

	}
	
	override public void invert() {}
}
