/*
 * Represents one placed part in an LDraw-style model: a transform matrix, a colour code from
 * LDrawPrimitive, and a reference to the LDrawModel that supplies its geometry, looked up by part
 * name through ModelLibrary. The model reference is resolved lazily: the Model getter calls
 * revalCache while it is null. Both revalCache and the Model setter subscribe the part to the
 * model and, for saved sub-models, to their modified and renamed events. Changing the model or the
 * transform clears the cached bounds, and bounds are then recomputed on demand from the model's
 * bounds under the current transform. Callbacks such as onModelModified, onSelectionStateChanged
 * and TransformChanged let other code react to these changes.
 */
using Studio.Application.Services;
using System.Collections.Generic;
using UnityEngine;

public class LDrawPart : LDrawPrimitive, ICollapsable, Studio.Common.ITransformable {
    /// <summary>
    /// Read only by IsInvertedByFlag, where a negative value flips the result; it starts at 1.
    /// </summary>
    public float Det = 1.0f;

    /// <summary>
    /// Each new instance gets its own random long, formatted as text, when it is constructed.
    /// </summary>
    public string UID
    {
        get;
        set;
    } = Studio.DataModel.Utility.RandomUtility.GenerateRandomLong().ToString();


    private bool isEnabled = true;
    private bool isSelected;
    private Matrix4x4 transform;

    public bool IsRemoved
	{
		get
		{
			return mIsRemoved;
		}
		set
		{
			mIsRemoved = value;
			// Reads the raw reference so setting the flag never triggers a library lookup.
			if (this.ModelWithoutCacheReval != null && this.ModelWithoutCacheReval.IsSavedAsSubModel) {
				// Restoring (false) always propagates to sub-parts; removing (true) propagates
				// only while the model's IsHaveAssignedPartInWorld is false. Each sub-part's own
				// setter repeats this, so the value travels down nested sub-models.
				if (!this.mIsRemoved || !this.ModelWithoutCacheReval.IsHaveAssignedPartInWorld) {
					foreach (LDrawPart ldrawpart in this.ModelWithoutCacheReval.SubLDrawPartsList) {
						ldrawpart.IsRemoved = this.mIsRemoved;
					}
				}
			}
		}
	}

	/// <summary>
	/// Reading Model first runs the lazy lookup; the result is null when no model can be resolved.
	/// </summary>
	public List<LDrawPart> AllSubBricks { get { if (Model == null) return null; return ModelWithoutCacheReval.SubLDrawPartsList; } }

	public bool IsEnabled
	{
		get
		{
			return this.isEnabled;
		}
		set
		{
			// The callback fires on every set, even when the value does not change; IsSelected
			// below fires only on a real change.
			this.isEnabled = value;
			if (this.onEnableStateChanged != null) {
				this.onEnableStateChanged(this);
			}
		}
	}

	public bool IsSelected
	{
		get
		{
			return this.isSelected;
		}
		set
		{
			if (this.isSelected != value) {
				this.isSelected = value;
				if (this.onSelectionStateChanged != null) {
					this.onSelectionStateChanged(this);
				}
			}
		}
	}

    public List<Studio.Connectivity.IConnectivity> CachedConnectivityList
    {
        get; 
        set;
    }

	public IReadOnlyList<Studio.Connectivity.MatrixItem> CachedStudMatrixItemList
	{
		get;
		set;
	}

	public IReadOnlyList<Studio.Connectivity.MatrixItem> CachedAntiStudMatrixItemList
	{
		get;
		set;
	}

    public bool IsInverted
	{
		get
		{
			return this.isInverted;
		}
		set
		{
			this.isInverted = value;
		}
	}

    /// <summary>
    /// True when exactly one of IsInverted and a negative Det holds. For example, IsInverted true
    /// with Det -1 gives false, because the two flips cancel.
    /// </summary>
    public bool IsInvertedByFlag => IsInverted != (Det < 0);

	public string PartName {
		get {
			return this.partName;
		}
		set {
			this.partName = value;
		}
	}
	public const string ParseIsPartHiddenBoolParameterError = "Failed to parse expected Is Part Hidden bool parameter";

    /// <summary>
    /// Raw model reference that never triggers a lookup; event handlers and cache code read it so
    /// that they avoid one.
    /// </summary>
    public LDrawModel ModelWithoutCacheReval
    {
        get;
        private set;
    }

    public LDrawModel Model {
		get {
			// When no model is held, revalCache tries to fetch one from ModelLibrary by part name,
			// so the result is still null if the library has not loaded that file.
			if( this.ModelWithoutCacheReval == null ) {
				this.revalCache();
			}
			return this.ModelWithoutCacheReval;
		}
		set {
			// Order matters: listeners are told before anything changes. Then the old model is
			// unsubscribed, including its sub-model events, and the new one is subscribed. Caches
			// are cleared last before onModelModified fires, so listeners see the old model first
			// and the new one at the end.
			if( this.onPrepareModelModified != null ) {
				this.onPrepareModelModified(this);
			}
			if (this.ModelWithoutCacheReval != null) {
				this.ModelWithoutCacheReval.Unsubscribe(this);
				if (this.ModelWithoutCacheReval.IsSavedAsSubModel) {
					EventDelegate.Remove(this.ModelWithoutCacheReval.onModelModified, this.HandleModelModified);
					EventDelegate.Remove(this.ModelWithoutCacheReval.onModelRenamed, this.HandleModelRenamed);
					this.ModelWithoutCacheReval.UnsubscribeSubModel(this);
				}
			}
			this.ModelWithoutCacheReval = value;
			if (this.ModelWithoutCacheReval != null) {
				this.ModelWithoutCacheReval.Subscribe(this);
				if (this.ModelWithoutCacheReval.IsSavedAsSubModel) {
					EventDelegate.Add(this.ModelWithoutCacheReval.onModelModified, this.HandleModelModified);
					EventDelegate.Add(this.ModelWithoutCacheReval.onModelRenamed, this.HandleModelRenamed);
					this.ModelWithoutCacheReval.SubscribeForSubModel(this);
				}
			}
			this.ClearTransformRelatedCache();
            // Connectivity and stud data come from the model's geometry, so they are invalid after
            // any model change.
            CachedConnectivityList = null;
			CachedStudMatrixItemList = null;
			CachedAntiStudMatrixItemList = null;
			if (this.onModelModified != null) {
				this.onModelModified(this);
			}
		}
	}

	public Vector3 Position
    {
		get
        {
			// Only the translation column is read or written; rotation and scale in the other
			// columns stay as they are.
			return this.transform.GetColumn(3);
		}
		set
        {
			this.transform.m03 = value.x;
			this.transform.m13 = value.y;
			this.transform.m23 = value.z;
			// The bounds caches depend on the transform, so they must be cleared before listeners
			// are told about the move.
			this.ClearTransformRelatedCache();
			TransformChanged?.Invoke();
		}
	}

	public Quaternion Rotation
	{
		get
		{
			return Studio.Common.Matrix4x4Utility.GetQuaternionFromTransformMatrix(this.transform);
		}
	}

	public Vector3 Scale
	{
		get
		{
			// Each axis scale is the length of a basis column, so it is never negative and cannot
			// show mirroring. For example, columns (2,0,0) and (-2,0,0) both give 2.
			return new Vector3(this.transform.GetColumn(0).magnitude, 
				this.transform.GetColumn(1).magnitude, 
				this.transform.GetColumn(2).magnitude);
		}
	}

    public Matrix4x4 TransformMatrix
    {
        get
        {
            return this.transform;
		}
        set
        {
            this.transform = value;
            this.ClearTransformRelatedCache();
            TransformChanged?.Invoke();
        }
    }

    public event System.Action TransformChanged;

    /// <summary>
    /// Swaps the reference without subscribing, unsubscribing, clearing caches or raising
    /// callbacks; the caller must handle all of those.
    /// </summary>
    public void SetModelWithoutNotification(LDrawModel model) {
		ModelWithoutCacheReval = model;
	}

    public void ClearTransformRelatedCache()
	{
        // Only the bounds vertices and corner flags are dropped; connectivity caches are cleared
        // separately wherever the model changes.
        this.cachedBoundsVertices = null;

        isValidCachedLeftTopNearCorner = false;
        isValidCachedRightBottomFarCorner = false;
	}

	/// <summary>
	/// Stores the flag without passing it down to sub-parts, as the IsRemoved setter would.
	/// </summary>
	public void SetIsRemovedWithoutModel(bool value)
	{
		mIsRemoved = value;
    }

    /// <summary>
    /// Registered on a sub-model's onModelModified. It clears the reference and lets revalCache
    /// fetch the model again from the library, then fires the instance callback and the static one.
    /// Finally it notifies the containing model if that model is itself a saved sub-model, so a
    /// change travels upward through nested sub-models.
    /// </summary>
    private void HandleModelModified() {
		if( this.onPrepareModelModified != null ) {
			this.onPrepareModelModified(this);
		}
		this.ModelWithoutCacheReval = null;
		this.revalCache();
		if( this.onModelModified != null ) {
			this.onModelModified(this);
		}
		if( onModelModified_s != null ) {
			onModelModified_s(this);
		}
		if (this.ParentStep != null && this.ParentStep.ParentModel != null &&
			this.ParentStep.ParentModel.IsSavedAsSubModel) {
			this.ParentStep.ParentModel.notifyModified();
		}
	}

	/// <summary>
	/// Keeps partName in step with the sub-model's file name, so later lookups by name in
	/// revalCache find the renamed model.
	/// </summary>
	private void HandleModelRenamed() {
		if (this.ModelWithoutCacheReval != null) {
			this.partName = this.ModelWithoutCacheReval.FileName;
		}
		if( this.onModelRenamed != null ) {
			this.onModelRenamed(this);
		}
	}

	/// <summary>
	/// Clears every cache, then fetches from the library only when no model is held and the library
	/// reports it loaded. Otherwise the reference is set to null, so this always ends with either a
	/// freshly fetched model or null.
	/// </summary>
	private void revalCache() {
		this.CachedConnectivityList = null;
		this.CachedStudMatrixItemList = null;
		this.CachedAntiStudMatrixItemList = null;
        ClearTransformRelatedCache();

		if (this.ModelWithoutCacheReval == null && ModelLibrary.Instance.IsModelLoaded(this.partName, this.useLOD1, true)) {
			this.ModelWithoutCacheReval = ModelLibrary.Instance.GetModelForFileName(this.partName, this.useLOD1);
			if (this.ModelWithoutCacheReval != null) {
				this.ModelWithoutCacheReval.Subscribe(this);
				if (this.ModelWithoutCacheReval.IsSavedAsSubModel) {
					this.ModelWithoutCacheReval.SubscribeForSubModel(this);
					EventDelegate.Add(this.ModelWithoutCacheReval.onModelModified, new EventDelegate.Callback(this.HandleModelModified));
					EventDelegate.Add(this.ModelWithoutCacheReval.onModelRenamed, new EventDelegate.Callback(this.HandleModelRenamed));
				}
			}
		}
		else
        {
			this.ModelWithoutCacheReval = null;
        }
	}

	/// <summary>
	/// Only the flag is toggled; the vertices stay as they are, unlike in LDrawQuad.
	/// </summary>
	public override void invert() {
		isInverted = !isInverted;
	}

	/// <summary>
	/// Starts with an empty LDrawModel and marked as removed.
	/// </summary>
	public LDrawPart(): base() {
        this.transform = Matrix4x4.identity;
		this.ModelWithoutCacheReval = new LDrawModel();
		IsRemoved = true;
    }

	public LDrawPart(string partName): base() {
        this.transform = Matrix4x4.identity;
		this.partName = partName;
		// Goes through the Model setter, so subscriptions and callbacks run here. If
		// ModelLibrary.Instance is null, the model is set to null and later reads of Model retry
		// the lookup.
		this.Model = ModelLibrary.Instance?.GetModelForFileName(partName, false);
	}

	/*
	 * 다른 클래스에서 cachedBoundsVertices 값이 필요하지만 오퍼레이션을 그때그때 계산하는 것을 피하기 위해 저장해 놓음.
	 */
    private Vector3[] cachedBoundsVertices;

    /// <summary>
    /// Computed once under the current transform and reused until ClearTransformRelatedCache. A
    /// null result (no model, or a model not ready) is not kept, so the next call tries again.
    /// </summary>
    public Vector3[] GetBoundsVertices() {
        if (cachedBoundsVertices == null) {
            cachedBoundsVertices = this.GetBoundsVertices(this.transform);
        }
        return cachedBoundsVertices;
    }

	/*
	 * 아래부터는 cachedBoundsVertices를 계산하기 위해 사용했던 메소드들.
	 */

	public Vector3 getCenter() {
		Vector3 leftTopNearCorner = this.getLeftTopNearCorner();
		Vector3 rightBottomFarCorner = this.getRightBottomFarCorner();
		// Midpoint of the two cached corners. For example, min (0,0,0) and max (20,24,20) give
		// (10,12,10).
		return (leftTopNearCorner + rightBottomFarCorner) / 2.0f;
	}

    /// <summary>
    /// Uses the given matrix, leaving the cached corners and the part's own transform untouched.
    /// </summary>
    public Vector3 getCenter(Matrix4x4 newTransform) {
        Vector3 leftTopNearCorner = this.getLeftTopNearCorner(newTransform);
        Vector3 rightBottomFarCorner = this.getRightBottomFarCorner(newTransform);
        return (leftTopNearCorner + rightBottomFarCorner) / 2.0f;
    }

    public Vector3 getBottomCenter() {
        Vector3 leftTopNearCorner = this.getLeftTopNearCorner();
        Vector3 rightBottomFarCorner = this.getRightBottomFarCorner();
        Vector3 result = (leftTopNearCorner + rightBottomFarCorner) / 2.0f;
        // The y of the max corner counts as the bottom. With the corners above the result is
        // (10,24,10).
        result.y = rightBottomFarCorner.y;
        return result;
    }

	/// <summary>
	/// Both corners are filled from one bounds call, and their validity flags are always set
	/// together and cleared together.
	/// </summary>
	private Vector3 cachedLeftTopNearCorner;
	private Vector3 cachedRightBottomFarCorner;
	public bool isValidCachedLeftTopNearCorner;
    private bool isValidCachedRightBottomFarCorner;

	public Vector3 getLeftTopNearCorner() {
		// Reading Model may run the lazy lookup; without a model the corner is the origin.
		if (this.Model == null) {
			return Vector3.zero;
		}

        if (!isValidCachedLeftTopNearCorner)
        {
            Bounds bounds = this.ModelWithoutCacheReval.getBounds(transform);

            cachedLeftTopNearCorner = bounds.min;
            cachedRightBottomFarCorner = bounds.max;

            isValidCachedLeftTopNearCorner = true;
            isValidCachedRightBottomFarCorner = true;
        }
        return cachedLeftTopNearCorner;
	}

    public Vector3 getLeftTopNearCorner(Matrix4x4 newTransform) {
        if (this.Model == null) {
            return Vector3.zero;
        }
        
        return this.ModelWithoutCacheReval.getBounds(newTransform).min; 
    }

    public Vector3 getRightBottomFarCorner() {
        if (this.Model == null) {
            return Vector3.zero;
        }

        if (!isValidCachedRightBottomFarCorner)
        {
            Bounds bounds = this.ModelWithoutCacheReval.getBounds(transform);

            cachedLeftTopNearCorner = bounds.min;
            cachedRightBottomFarCorner = bounds.max;

            isValidCachedLeftTopNearCorner = true;
            isValidCachedRightBottomFarCorner = true;
        }

        return cachedRightBottomFarCorner;
	}

	/// <summary>
	/// Uncached; computes the max corner under newTransform without touching the stored corners.
	/// </summary>
	public Vector3 getRightBottomFarCorner(Matrix4x4 newTransform) {
        if (this.ModelWithoutCacheReval == null) {
            return Vector3.zero;
        }
        return this.ModelWithoutCacheReval.getBounds(newTransform).max;
    }

	// 계산이 제대로 안 돼있으면 null을 리턴한다.

	public Vector3[] GetBoundsVerticesOfVisibleOnly(Matrix4x4 newTransform) {
		// Null is returned unless a model is resolved, fully loaded, and either rendered as a
		// sub-model or flattened.
		if (this.Model == null) {
			return null;
		}
        if (!this.Model.IsFullyLoaded) {
            return null;
        }

        if (!this.Model.IsRenderedAsSubModel && !this.Model.IsFlattened) {
            return null;
        }

        // The model-space corners of visible geometry are moved point by point into newTransform's
        // space; the output has room for eight box corners.
        Vector3[] vertDataOrg = this.ModelWithoutCacheReval.GetBoundVerticesOfVisibleOnly();
        Vector3[] vertDataNew = new Vector3[8];
        for (var i = 0; i < vertDataOrg.Length; i++) {
            vertDataNew[i] = newTransform.MultiplyPoint(vertDataOrg[i]);
        }
        return vertDataNew;
    }

    public Vector3[] GetBoundsVertices(Matrix4x4 newTransform) {
        if (this.Model == null) {
            return null;
        }
        if (!this.Model.IsFullyLoaded) {
            return null;
        }
        
        if (!this.Model.IsRenderedAsSubModel && !this.Model.IsFlattened) {
            return null;
        }

        // Same as the visible-only variant, but it uses the model's full bounds.
        Vector3[] vertDataOrg = this.ModelWithoutCacheReval.GetBoundsVertices();
        Vector3[] vertDataNew = new Vector3[8];
        for (var i = 0; i < vertDataOrg.Length; i++) {
            vertDataNew[i] = newTransform.MultiplyPoint(vertDataOrg[i]);
        }
        return vertDataNew;
    }

    /// <summary>
    /// Acts only on user-level sub-models. It recurses into nested user-level sub-models and sets
    /// ColorCode on every other sub-part, so the colour reaches each leaf part while this part's
    /// own colour code is left unchanged.
    /// </summary>
    public void forceUpdateSubPartsColor(int colorCode) {
        if (Model != null)
        {
            if(Model.IsUserLevelSubModel)
            {
                foreach(var subPart in Model.SubLDrawPartsList)
                {
                    if (subPart.Model != null && subPart.Model.IsUserLevelSubModel)
						subPart.forceUpdateSubPartsColor(colorCode);
					else
						subPart.ColorCode = colorCode;
				}
			}
        }
	}

    /// <summary>
    /// Static, so it is shared by every part; HandleModelModified fires it after each
    /// sub-model-driven refresh.
    /// </summary>
    public static LDrawPartDelegate onModelModified_s;

	public LDrawPartDelegate onPrepareModelModified;
	public LDrawPartDelegate onModelModified;

	public LDrawPartDelegate onEnableStateChanged;

	public LDrawPartDelegate onModelRenamed;

	public LDrawPartDelegate onSelectionStateChanged;

	/// <summary>
	/// Builds a cache key from a name and the colour code. For example, partName "abc" with colour
	/// 4 gives "abc_4". Without a model the key is the empty string.
	/// </summary>
	public string generateKey() {
		if (this.Model == null) {
			return "";
		}

		//Since the original file name itself can be seen lots of subBricks inside it. (it is not unique)
		//It needs to include subBricks
		if (this.Model.IsModifiedFlexibleOrAssemblyBrick)
			return this.ModelWithoutCacheReval.OriginalFilename + "_" + (object)this.colorCode;

        return this.partName + "_" + (object)this.colorCode;
	}

	public delegate void LDrawPartDelegate( LDrawPart part );

	protected bool isInverted;

	private string partName;
	/// <summary>
	/// Passed to the library calls in revalCache; the constructor lookup passes false instead.
	/// </summary>
	public bool useLOD1;

	/// <summary>
	/// Starts true, so a part counts as removed until something sets the flag otherwise.
	/// </summary>
	private bool mIsRemoved = true;
}
