/*
 * Holds one build step of a model: an ordered list of primitives, a description, and camera
 * rotation settings. Adding, inserting or removing a primitive updates its ParentStep, raises
 * onChangedSubPrimitive, and marks the primitives' Index values stale until UpdateStepIndex
 * renumbers them. The step finds its own index lazily in the parent model's step list.
 * CalculateBounds merges the part bounds of every step up to and including this one.
 */
using System.Collections.Generic;
using Studio.Application.Services;
using Studio.Connectivity;
using Unity.Profiling;
using UnityEngine;

public class LDrawStep : ICollapsable
{
    private static readonly ProfilerMarker s_AddSubPrimitiveMarker
        = new ProfilerMarker("LDrawStep.AddSubPrimitive");
    public int Index {
		get {
            // -1 means the index is unknown. The first read with a parent model looks it up and
            // stores it, and the stored value is not recomputed afterwards, so code that reorders
            // steps must set it.
            if (m_index == -1 && ParentModel != null)
            {
                m_index = ParentModel.Steps.IndexOf(this);
            }
            return m_index;
		}
        set {
			m_index = value;
		}
	}
	private string m_desc;
    public string Desc {
		get {
			return m_desc;
		}
		set {
			m_desc = value;
			if(onChangedDesc != null) {
				onChangedDesc();
			}
		}
	}
	private int m_index = -1;

	public LDrawModel ParentModel { get; set; }

	private List<LDrawPrimitive> subPrimitives;
	public List<LDrawPrimitive> SubPrimitives { get { return this.subPrimitives; } }

	public List<LDrawPart> SubParts { 
	    get {
            // A new list is built on each read, keeping only LDrawPart entries in order; changing
            // it does not change the step.
            List<LDrawPart> subParts = new List<LDrawPart>();
            foreach (LDrawPrimitive primitive in subPrimitives) {
                if(primitive is LDrawPart) {
                    subParts.Add(primitive as LDrawPart);
                }
            }
            return subParts;
	    }
	}

    public VoidDelegate onChangedDesc;

    public LDrawPrimitiveDelegate onChangedSubPrimitive;

    public Studio.DataModel.LDraw.LDrawStepRotationType RotationType { get; set; }

    public Vector3 RotationAngle { get; set; }
    
    public Studio.DataModel.Camera.CameraControlInfo CameraControlInfo { get; set; }
    public bool IsValidPrimitiveIndex { get; set; }
    public bool useLOD1;
    
    public LDrawStep() {
        this.subPrimitives = new List<LDrawPrimitive>();
		RotationType = Studio.DataModel.LDraw.LDrawStepRotationType.Auto;
        
	}

    public bool IsCertified
    {
        get;
        set;
    }

    public void UpdateStepIndex()
    {
	    // Numbers primitives 0 to n-1 in list order; the add, insert, remove and clear methods
	    // mark these numbers invalid again.
	    int i = 0;
	    foreach (LDrawPrimitive primitive in subPrimitives)
	    {
		    primitive.Index = i++;
	    }

	    IsValidPrimitiveIndex = true;
    }

    public void addSubPrimitive(LDrawPrimitive primitive, bool notifyEvent = true) {
        using var _ = s_AddSubPrimitiveMarker.Auto();
        {
            IsValidPrimitiveIndex = false;
            // Only the previous step's callback is raised here; that step's list is not changed.
            if (primitive.ParentStep != null && primitive.ParentStep.onChangedSubPrimitive != null)
            {
                primitive.ParentStep.onChangedSubPrimitive(primitive);
            }


            this.subPrimitives.Add(primitive);
            primitive.ParentStep = this;
            // Callers adding many primitives can pass false and call NotifyChangedSubPrimitive
            // once afterwards.
            if (notifyEvent && onChangedSubPrimitive != null)
            {
                onChangedSubPrimitive(primitive);
            }
        }
	}
	
	public void insertSubPrimitive(int index, LDrawPrimitive primitive) {
        IsValidPrimitiveIndex = false;
        
		// duplicate subPrimitive
		if(this.subPrimitives.Contains(primitive)) {
			primitive.ParentStep = this;
			return;
		}
		// The old step is notified only when it differs from this one.
		if(primitive.ParentStep != null && primitive.ParentStep != this && primitive.ParentStep.onChangedSubPrimitive != null) {
			primitive.ParentStep.onChangedSubPrimitive(primitive);
		}

		// Any index at or past the end appends, so an index larger than Count does not reach
		// List.Insert, which would throw.
		if(index >= this.subPrimitives.Count) {
			this.subPrimitives.Add(primitive);
		} else {
	        this.subPrimitives.Insert(index, primitive);
		}
        primitive.ParentStep = this;

        if (onChangedSubPrimitive != null) {
            onChangedSubPrimitive(primitive);
        }
	}

    public void removeSubPrimitive(LDrawPrimitive primitive, bool notifyEvent = true) {
        IsValidPrimitiveIndex = false;
        // List.Remove takes out only the first match and does nothing when the primitive is
        // absent, but ParentStep is cleared either way.
        this.subPrimitives.Remove(primitive);
        primitive.ParentStep = null;
        if (notifyEvent && onChangedSubPrimitive != null) {
            onChangedSubPrimitive(primitive);
        }
	}

	public void clearSubPrimitives() {
        IsValidPrimitiveIndex = false;
        this.subPrimitives.Clear();
        if (onChangedSubPrimitive != null) {
            // Null tells listeners that the whole list changed rather than one primitive.
            onChangedSubPrimitive(null);
        }
	}
    
    public void RemoveCameraRotation()
    {
        this.RotationType = Studio.DataModel.LDraw.LDrawStepRotationType.Auto;
        CameraControlInfo = null;
    }

    public void ApplyCurrentCameraRotation(OrbitControl orbitControl)
    {
        if(CameraControlInfo == null)
        {
            CameraControlInfo = new Studio.DataModel.Camera.CameraControlInfo();
        }

        // exportTo fills CameraControlInfo from the orbit camera; the step then uses that fixed
        // final rotation.
        orbitControl.exportTo(CameraControlInfo);

        RotationType = Studio.DataModel.LDraw.LDrawStepRotationType.FinalRotation;
        // The radian angles become degrees, with Fai negated. For example, Fai 0.5 and Theta 1
        // give about (-28.6, 57.3, 0).
        RotationAngle = new Vector3(-CameraControlInfo.Fai * Mathf.Rad2Deg, CameraControlInfo.Theta * Mathf.Rad2Deg, 0.0f);

        Script.Services.LoadedFileService.Instance.LoadedFile.IsModified = true;
    }

    public void NotifyChangedSubPrimitive(LDrawPrimitive primitive = null)
    {
        onChangedSubPrimitive?.Invoke(primitive);
    }

    /// <summary>
    /// Walks the parent model's steps in order and stops after this step, growing one box over the
    /// bound vertices of every primitive, each treated as an LDrawPart. ParentModel must be set.
    /// </summary>
    public Bounds CalculateBounds() {
        Bounds finalBound = new Bounds();
        foreach (LDrawStep stepObj in ParentModel.Steps) {
            foreach (LDrawPrimitive subPrimitive in stepObj.SubPrimitives) {
                Vector3[] vertDataNew = (subPrimitive as LDrawPart).GetBoundsVertices();

                    // While the box still has zero size it is re-centred on the first vertex, so
                    // the default box at the origin is not counted.
                    if(finalBound.size == Vector3.zero) {
                    finalBound.center = vertDataNew[0];
                    for (int i=1;i< vertDataNew.Length; i++) {
                        finalBound.Encapsulate(vertDataNew[i]);
                    }
                } else {
                    for (int i = 0; i < vertDataNew.Length; i++) {
                        finalBound.Encapsulate(vertDataNew[i]);
                    }
                }
            }
            if (stepObj == this) {
                break;
            }
        }
        return finalBound;
    }
    
    public delegate void VoidDelegate();
    public delegate void LDrawPrimitiveDelegate(LDrawPrimitive primitive);
}
