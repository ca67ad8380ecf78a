/*
 * Base type for LDraw drawing elements: it stores vertices, a colour code and a hidden flag, and
 * raises callbacks when colour or visibility change. Subclasses fill the vertex array and define
 * invert. Static helpers parse and round floats to a fixed precision.
 */
using Script.Services;
using Studio.Application.Services;
using Studio.DataModel.Info;
using System;
using System.Collections;
using System.Globalization;
using UnityEngine;

abstract public class LDrawPrimitive {
    public int Index { get; set; }

	protected int colorCode;

	protected bool isHidden;

	/// <summary>
	/// Looked up in the colour library on every read, so it always follows ColorCode.
	/// </summary>
	public Color Color { get { return IColorLibrary.Instance.GetColorForLDrawCode(this.ColorCode); } }

    public StudioColor LDrawColor => IColorLibrary.Instance.GetStudioColorForLDrawCode(ColorCode);
    
	/// <summary>
	/// Both hide callbacks fire on every set, even when the value does not change.
	/// </summary>
	public bool IsHided { get { return this.isHidden; } set {
			this.isHidden = value;
			if (this.onHideChanged != null) {
				this.onHideChanged();
			}
			if (this.onHideChangedWithPrimitive != null) {
				this.onHideChangedWithPrimitive(this);
			}
		} }

	public VoidDelegate onColorChanged;

	public VoidDelegate onHideChanged;
	public LDrawPrimitiveDelegate onHideChangedWithPrimitive;
	protected LDrawStep parentStep;
    public LDrawStep ParentStep {
		get {
			return this.parentStep;
		}
        set
        {
			this.parentStep = value;
        }
	}

    public Vector3[] Vertices {
	    get {
			return this.vertices;
	    }
	}
	public int ColorCode {
		get {
            return colorCode;
        }
        set {
			this.colorCode = value;
			if (this.onColorChanged != null) {
				this.onColorChanged();
			}
		}
	}

	protected Vector3[] vertices;
    
    public LDrawPrimitive() {
		// New primitives start with colour code 16; the copy constructor overwrites it.
		this.colorCode = 16;
	}

    public LDrawPrimitive(LDrawPrimitive original) : this() {
		// Copies element by element so the copy can be transformed without moving the original's
		// vertices; original.vertices must not be null.
		vertices = new Vector3[original.vertices.Length];
        for (int i = 0; i < vertices.Length; i++) {
			vertices[i] = original.vertices[i];
        }
		this.colorCode = original.ColorCode;
	}
    public delegate void IntDelegate(int colorCode);

	abstract public void invert();

	public void applyTransform(Matrix4x4 matrix) {
        for (int i = 0; i < vertices.Length; i++) {
			// MultiplyPoint3x4 treats the matrix as affine and skips the projective divide;
			// vertices are changed in place.
			vertices[i] = matrix.MultiplyPoint3x4(vertices[i]);
        }
    }

    public static float parseFloat(ReadOnlySpan<char> str, float precision = 0.00001f) {
        try {
            // Rounds to the nearest multiple of precision. For example, "1.234567" gives about
            // 1.23457 with the default. If float parsing throws, the text is parsed as double and
            // cast; if that also throws, the result is 0, so malformed input becomes 0.
            return Mathf.Round(float.Parse(str, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture) / precision) * precision;
        } catch {
            try {
                return Mathf.Round((float)double.Parse(str, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture) / precision) * precision;
            } catch {
                return 0.0f;
            }
        }
    }

    public static float roundFloat(float fValue, float precision = 0.00001f) {
        // Same rounding as parseFloat, for values that are already numbers.
        return Mathf.Round(fValue / precision) * precision;
    }

    /// <summary>
    /// Does nothing by default, so primitives that do not override it never add hits.
    /// </summary>
    virtual public void hitTest(Ray pickRay, Matrix4x4 transform, Hashtable hits) {
    }

    public delegate void LDrawPrimitiveDelegate(LDrawPrimitive primitive);
    public delegate void VoidDelegate();
}
