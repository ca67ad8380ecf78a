using UnityEngine;
using Studio.DataModel.LDraw;
using UnityEngine.Rendering;

/// <summary>
/// Starts with room for two vertices; inverting it does nothing.
/// </summary>
public class LDrawConditionalLine : LDrawPrimitive {
	
	public LDrawConditionalLine() : base() {
		this.vertices = new Vector3[2];
	}

	public LDrawConditionalLine(LDrawConditionalLine original) : base(original) {

	}
	
	override public void invert() {}
}
