/*
 * Holds an immutable text value; inverting it does nothing.
 */
using UnityEngine;
using Studio.DataModel.LDraw;

public class LDrawComment : LDrawPrimitive{
	public string Value {get; private set;}

	public LDrawComment(string value) : base() {
		this.Value = value;
	}

	public LDrawComment(LDrawComment original) {
		this.Value = original.Value;
	}

	override public void invert() {}
}
