/*
 * Implements a single shared move gizmo, created on demand from a resource prefab: a center cube
 * and three axis sliders placed around a target position and rotation. Callers set targetRay, then
 * drive it with OnPress, OnDragStart, OnDrag and OnDragEnd in that order. The hit slider fixes the
 * axis. Each drag projects the ray onto that axis, snaps the length to the grid and translates the
 * selected bricks through the wrapper, and drag end commits the final transform. Header brick
 * changes re-seed the target transform, and OnMouseMove swaps hover materials on the sliders.
 */
using UnityEngine;
using Studio.Common;
using Studio.Connectivity;

public class ActionPaletteForBufferExchange:MonoBehaviour {
	/// <summary>
	/// Shared instance. Instance sets it through init, and Destroy clears it.
	/// </summary>
	private static ActionPaletteForBufferExchange current;
	Transform centerCube_Tr;
	Vector3 defaultCenterCubeScale = new Vector3( 4f, 4f, 4f );
	int defaultSliderDistance = 1;
	Vector3 defaultSliderScale = new Vector3( 1f, 1f, 1f );
	Material mCenterCubeDefaultMaterial;
	Vector3 mHitPoint;
	Transform mHittedTransform;
	bool mIsOnDrag = false;
	Material mSliderDefaultMaterial;
	Material mSliderHoverMaterial;
	Material mSliderYDefaultMaterial;
	Material mSliderYHoverMaterial;
	/// <summary>
	/// A value of -1 means no zoom distance has been passed yet. repositionMoveGuide treats -1 as
	/// "reuse the last value".
	/// </summary>
	float lastZoomDistance = -1;
	public Quaternion initialRotation;
	Transform prevHoveredTransform;
	Transform sliderX_Tr;
	Transform sliderY_Tr;
	Transform sliderZ_Tr;
	Vector3 startDragPos;
	public Vector3 targetPosition;
	/// <summary>
	/// Every hit test and drag computation reads this ray, so callers must update it before calling
	/// OnPress, OnDrag or OnMouseMove.
	/// </summary>
	public Ray targetRay;
	public Quaternion targetRotation;

	public static bool IsInstantiated {
		get { return current != null; }
	}

	public static ActionPaletteForBufferExchange Instance {
		get {
			if(current == null) {
				// The prefab is placed at the scene root. init must run next, because every other
				// member relies on the child transforms and the subscription it sets up.
				GameObject I_GO_MoveGuide = ( GameObject )Instantiate( Resources.Load( "ActionPalette/MoveTool/Move Control for BufferExchange" ) );
				I_GO_MoveGuide.transform.SetParent( null );
				I_GO_MoveGuide.transform.position = Vector3.one;
				current = I_GO_MoveGuide.GetComponent<ActionPaletteForBufferExchange>();
				current.init();
			}
			return current;
		}
	}

	public bool IsOnDrag {
		get { return mIsOnDrag; }
	}

	bool IsDestroyed { get; set; }

	/// <summary>
	/// Each material is loaded on first use and cached. If the load yields null, the next access
	/// tries again.
	/// </summary>
	Material SliderDefaultMaterial {
		get {
			if(mSliderDefaultMaterial == null) {
				mSliderDefaultMaterial = Resources.Load( "ActionPalette/Ins_SliderMaterial" ) as Material;
			}
			return mSliderDefaultMaterial;
		}
	}

	Material SliderHoverMaterial {
		get {
			if(mSliderHoverMaterial == null) {
				mSliderHoverMaterial = Resources.Load( "ActionPalette/Ins_SliderHoverMaterial" ) as Material;
			}
			return mSliderHoverMaterial;
		}
	}

	Material SliderYDefaultMaterial {
		get {
			if(mSliderYDefaultMaterial == null) {
				mSliderYDefaultMaterial = Resources.Load( "ActionPalette/Ins_SliderYMaterial" ) as Material;
			}
			return mSliderYDefaultMaterial;
		}
	}

	Material SliderYHoverMaterial {
		get {
			if(mSliderYHoverMaterial == null) {
				mSliderYHoverMaterial = Resources.Load( "ActionPalette/Ins_SliderYHoverMaterial" ) as Material;
			}
			return mSliderYHoverMaterial;
		}
	}

	Material CenterCubeDefaultMaterial {
		get {
			if(mCenterCubeDefaultMaterial == null) {
				mCenterCubeDefaultMaterial = Resources.Load( "ActionPalette/Ins_CenterCubeMaterial" ) as Material;
			}
			return mCenterCubeDefaultMaterial;
		}
	}


	/// <summary>
	/// Passing -1 reuses the last zoom. Cube and sliders scale by the square root of zoom, and
	/// slider offset is defaultSliderDistance/zoom plus zoom. Example: zoom 4 gives cube scale 8,
	/// slider scale 2 and offset 0.25+4=4.25.
	/// </summary>
	public void repositionMoveGuide( float zoomDistance = -1 ) {
		if(zoomDistance == -1) zoomDistance = lastZoomDistance;
		else lastZoomDistance = zoomDistance;

		Vector3 scaleSlider = defaultSliderScale * zoomDistance;
		centerCube_Tr.localScale = defaultCenterCubeScale * Mathf.Sqrt( zoomDistance );

		centerCube_Tr.localPosition = targetPosition;
		centerCube_Tr.localRotation = targetRotation;

		float distance = ( defaultSliderDistance / zoomDistance ) + scaleSlider.y;

		// Each rotation turns the slider's local up onto the direction it is placed in: X toward
		// left, Y toward down, Z toward forward. OnClick relies on this when it reports
		// localRotation*up as the axis.
		sliderX_Tr.localRotation = targetRotation * Quaternion.Euler(Vector3.forward * 90);
		sliderX_Tr.localPosition = targetPosition + targetRotation * Vector3.left * distance;
		sliderX_Tr.localScale = defaultSliderScale * Mathf.Sqrt( zoomDistance );

		sliderY_Tr.localRotation = targetRotation * Quaternion.Euler(Vector3.left * 180);
		sliderY_Tr.localPosition = targetPosition + targetRotation * Vector3.down * distance;
		sliderY_Tr.localScale = defaultSliderScale * Mathf.Sqrt( zoomDistance );

		sliderZ_Tr.localRotation = targetRotation * Quaternion.Euler(Vector3.right * 90);
		sliderZ_Tr.localPosition = targetPosition + targetRotation * Vector3.forward * distance;
		sliderZ_Tr.localScale = defaultSliderScale * Mathf.Sqrt( zoomDistance );
	}

	public void setTargetTransform( Vector3 pos, Quaternion rotation ) {
		this.targetPosition = pos;
		this.targetRotation = rotation;
	}


	/// <summary>
	/// Intersects the line from lineFrom toward lineTo with the plane through pOrigin with normal
	/// pn, using k = -n·w / n·v. It returns lineTo when the line is nearly parallel or the hit lies
	/// behind lineFrom. Example: plane z=0, line (0,0,-10) to (0,0,10) gives k=0.5 and the point
	/// (0,0,0).
	/// </summary>
	Vector3 lineToPlaneIntersection( Vector3 pOrigin, Vector3 pn, Vector3 lineFrom, Vector3 lineTo ) {
		Vector3 v = lineTo - lineFrom;
		Vector3 w = lineFrom - pOrigin;

		float dot1 = Vector3.Dot( pn, v );
		float dot2 = -Vector3.Dot( pn, w );

		if(Mathf.Abs( dot1 ) < 0.0001f) {
			return lineTo;
		}

		float k = dot2 / dot1;

		if(k < 0) {
			return lineTo;
		}

		return lineFrom + k * v;
	}


	/// <summary>
	/// The gizmo sits at the brick center in world space. The center-to-position offset, rotated by
	/// the parent matrix, is subtracted before the inverse parent matrix maps the point into parent
	/// space for the header brick.
	/// </summary>
	void moveTargetBricks() {
		LDrawPart headerBrick = SelectionManager.Instance.HeaderBrick;
		Vector3 movedPos;
		Matrix4x4 invertedMatrix = SubModelEditingManager.Instance.ParentCombinedTransformMatrix;
		invertedMatrix = invertedMatrix.inverse;
		movedPos = invertedMatrix.MultiplyPoint3x4(targetPosition - SubModelEditingManager.Instance.ParentCombinedTransformMatrix.MultiplyVector(headerBrick.getCenter() - headerBrick.Position));
		BelleMexWrapper.Instance.translateSelectingBricks( headerBrick, movedPos, false, true );
	}

	/// <summary>
	/// Adds diff to the header brick position and maps the sum through the inverse parent matrix
	/// before translating the selection.
	/// </summary>
	public void moveTargetBricks(Vector3 diff) {
		LDrawPart headerBrick = SelectionManager.Instance.HeaderBrick;
		BelleMexWrapper.Instance.translateSelectingBricks( headerBrick, SubModelEditingManager.Instance.ParentCombinedTransformMatrix.inverse.MultiplyPoint3x4(headerBrick.Position + diff), false, true);
	}

	Transform hittest( out Vector3 hitPoint ) {
		RaycastHit hit;
		// Only colliders on the layer named "ActionPalette" can be hit. On a miss, hitPoint is
		// zero and the result is null.
		if(Physics.Raycast( targetRay, out hit, Mathf.Infinity, 1 << LayerMask.NameToLayer( "ActionPalette" ) )) {
			Transform tr = hit.collider.transform;
			hitPoint = hit.point;
			return tr;
		} else {
			hitPoint = Vector3.zero;
			return null;
		}
	}

	/// <summary>
	/// Clears the drag anchor, then passes the header brick's current matrix with the first flag
	/// set to true, and refreshes the selection's initial transform.
	/// </summary>
	void confirmUpdateTargetBricks() {
		 
		startDragPos.Set( 0, 0, 0 );

		LDrawPart headerBrick = SelectionManager.Instance.HeaderBrick;
		BelleMexWrapper.Instance.translateSelectingBricks( headerBrick, headerBrick.TransformMatrix, true, true );
		SelectionManager.Instance.updateInitialTransform();
	}

	Vector3 getWorldPositionOnPlane( Vector3 screenPosition, float z ) {

		// The plane faces the ray direction and passes through z on the Z axis, so the result is
		// where targetRay crosses it.
		Plane xy = new Plane( targetRay.direction, new Vector3( 0, 0, z ) );
		float distance;
		xy.Raycast( targetRay, out distance );
		return targetRay.GetPoint( distance );
	}


	/**
	 * @brief 드래그에 따른 목표 좌표 값을 리턴한다.
	 * @param sliderTr 드래그하는 슬라이더 Transformation
	 * @return 드래그에 의한 목표 좌표값 Vector3 
	**/
	Vector3 getTargetPositionByDrag( Transform sliderTr ) {

		Vector3 targetOrigin = targetPosition; // 조정기준
		Vector3 rayOrigin = targetRay.origin; // 카메라 위치 기준
		float depth = ( targetPosition + targetRay.direction * 10000.0f ).z; // 10,000M 떨어진곳의 Z좌표,

		Vector3 mouseWp = getWorldPositionOnPlane( Input.mousePosition, depth ); // 마우스 위치의 화면좌표계

		// 마우스의 depth에서의 라인 [카메라:마우스Pos] 과 Move기준선의 [물체:슬라이더Pos] 의 교점(=마우스와 가장 가까운 기준선의 좌표
		Vector3 crossOnLinePoint = lineToPlaneIntersection( targetOrigin, targetRay.direction, rayOrigin, mouseWp );
		// Projects the slider onto the same plane through the target, perpendicular to the ray.
		// Lengths measured from the target then share one plane.
		Vector3 crossOnTarget = lineToPlaneIntersection( targetOrigin, targetRay.direction, rayOrigin, sliderTr.position );

		Vector3 crossVector = crossOnLinePoint - targetOrigin;
		Vector3 sliderOriginVector = crossOnTarget - targetOrigin;

		// 카메라위치,타겟의위치, 마우스위치를 기준으로 한 2D상의 이동 각도 구하기

		float crossOnLineAngle = Mathf.Acos( Vector3.Dot( crossVector, sliderOriginVector ) / crossVector.magnitude / sliderOriginVector.magnitude );

		// 선의 시작부분에서 두 교점이 만나는 벡터(타겟 본인에 대한 교점과 타겟의 마우스에 대한 교점의 벡터)의 거리값 
		float movingLength = crossVector.magnitude * Mathf.Cos( crossOnLineAngle ) - sliderOriginVector.magnitude;

		// 객체중심에 대해 초기 드래그 지점의 반대의(축방향의) 단위벡터 구하기
		Vector3 oppositeNormalizedVector = ( sliderTr.position - targetOrigin ).normalized;

		// 그리드에 의해 값 변경
		if(sliderTr == sliderY_Tr) {
			// The Y slider uses its own grid rounding, separate from the X and Z sliders.
			movingLength = GridExtensions.RoundToGridUnitY(Preferences.Instance.BelleMexConfig.GridType, movingLength);
		} else {
			movingLength = GridExtensions.RoundToGridUnit( Preferences.Instance.BelleMexConfig.GridType, movingLength );
		}
			

		// 목표 위치 구하기
		Vector3 targetTargetPosition = targetPosition + oppositeNormalizedVector * movingLength;

		// 만약 결과값이 NaN 이면 복구 시켜준다
		if(float.IsNaN( targetTargetPosition.x ) || float.IsNaN( targetTargetPosition.y ) || float.IsNaN( targetTargetPosition.z )) targetTargetPosition = sliderTr.position;

		// When crossVector has zero length, the division yields NaN. The check above then
		// substitutes the slider position.
		return targetTargetPosition;
	}

	/// <summary>
	/// startDragPos holds the previous snapped result, so only the step between consecutive snapped
	/// positions is added to targetPosition. Example: previous 10, now 12 moves the target by 2 and
	/// stores 12.
	/// </summary>
	void OnDragSlider( Transform targetSlider ) {

		Vector3 targetTargetPosition = getTargetPositionByDrag( targetSlider );

		// 마우스가 드래그한 만큼 타겟을 이동시킨다
		Vector3 colliderPositionAfterDrag = targetPosition + ( targetTargetPosition - startDragPos );
		startDragPos = targetTargetPosition;
		// Move current Target
		this.targetPosition = colliderPositionAfterDrag;

		moveTargetBricks();
	}


	/// <summary>
	/// Does nothing without a header brick. Otherwise the target becomes the brick center in world
	/// space, with parent rotation times brick rotation. The gizmo is not repositioned here.
	/// </summary>
	public void OnUpdateHeaderBrick() {
		if (SelectionManager.Instance.HeaderBrick != null)
		{
			Vector3 t = SubModelEditingManager.Instance.ParentCombinedTransformMatrix.MultiplyPoint3x4(SelectionManager.Instance.HeaderBrick.getCenter());
			Quaternion r = Matrix4x4Utility.GetQuaternionFromTransformMatrix(SubModelEditingManager.Instance.ParentCombinedTransformMatrix) * SelectionManager.Instance.HeaderBrick.Rotation;
			setTargetTransform(t, r);
		}
	}

	/// <summary>
	/// Returns true for any hit on the gizmo layer. directionVector stays zero unless a slider was
	/// hit.
	/// </summary>
	public bool OnClick( out Vector3 directionVector ) {
		directionVector = Vector3.zero;

		mHittedTransform = hittest( out mHitPoint );
		if(mHittedTransform == null) return false;

		if(mHittedTransform == sliderX_Tr || mHittedTransform == sliderY_Tr || mHittedTransform == sliderZ_Tr) {
			directionVector = mHittedTransform.localRotation * Vector3.up;
		}
		return true;
	}

	/// <summary>
	/// Drag state starts only when the press hits the gizmo, and the current rotation is saved in
	/// initialRotation. A release always clears drag state and returns false.
	/// </summary>
	public bool OnPress( bool isDown ) {
		if(isDown) {
			mHittedTransform = hittest( out mHitPoint );
			if(mHittedTransform != null) {
				mIsOnDrag = true;
				initialRotation = targetRotation;
				return true;
			}
		} else {
			mIsOnDrag = false;
		}
		return false;
	}

	/// <summary>
	/// Records the starting snapped position so the first OnDrag measures from it. A hit on the
	/// center cube still returns true but sets no anchor.
	/// </summary>
	public bool OnDragStart() {
		if(mIsOnDrag) {
			if(mHittedTransform == sliderX_Tr || mHittedTransform == sliderY_Tr || mHittedTransform == sliderZ_Tr) {
				startDragPos = getTargetPositionByDrag( mHittedTransform );
			}
			return true;
		}
		return false;
	}

	public bool OnDrag( Vector2 delta ) {
		if(mIsOnDrag) {
			if(mHittedTransform == sliderX_Tr || mHittedTransform == sliderY_Tr || mHittedTransform == sliderZ_Tr) {
				OnDragSlider( mHittedTransform );
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// Commits only slider drags, but clears drag state for any hit.
	/// </summary>
	public bool OnDragEnd() {
		if(mIsOnDrag) {
			if(mHittedTransform == sliderX_Tr || mHittedTransform == sliderY_Tr || mHittedTransform == sliderZ_Tr) {
				confirmUpdateTargetBricks();
			}
			mIsOnDrag = false;
			return true;
		}
		return false;
	}

	/// <summary>
	/// When the hover target is unchanged, it returns early so materials are not reassigned every
	/// frame. Otherwise the previous slider gets its default material back, and the Y slider uses
	/// its own pair of materials.
	/// </summary>
	public bool OnMouseMove() {
		Vector3 _;
		Transform ht = hittest( out _ );
		if(ht != null && ht == prevHoveredTransform) return true;
		if(prevHoveredTransform != null) {
			if(prevHoveredTransform == sliderX_Tr || prevHoveredTransform == sliderY_Tr || prevHoveredTransform == sliderZ_Tr) {
				prevHoveredTransform.GetComponent<MeshRenderer>().material = ( prevHoveredTransform == sliderY_Tr ? SliderYDefaultMaterial : SliderDefaultMaterial );
			}
		}
		
		prevHoveredTransform = ht;
		if(ht == null) {
			return false;
		}

		if(ht == sliderX_Tr || ht == sliderY_Tr || ht == sliderZ_Tr) {
			ht.GetComponent<MeshRenderer>().material = ( ht == sliderY_Tr ? SliderYHoverMaterial : SliderHoverMaterial );
		}
		return true;
	}

	void handleChangeSnapInUse() {
	}

	/// <summary>
	/// Subscribed in init and removed in OnDestroy, so each instance holds exactly one
	/// subscription.
	/// </summary>
	void initEventListener() {
		SelectionManager.Instance.onChangeHeaderBrick += OnUpdateHeaderBrick;
	}

	/// <summary>
	/// The child names must match the prefab, or the slider fields stay null.
	/// </summary>
	void getChildComponents() {
		// Slider, CenterCube 
		centerCube_Tr = transform.Find( "CenterCube" );
		sliderX_Tr = transform.Find( "Slider_X" );
		sliderY_Tr = transform.Find( "Slider_Y" );
		sliderZ_Tr = transform.Find( "Slider_Z" );
	}

	void init() {
		getChildComponents();
		initEventListener();
		
		if (SelectionManager.Instance.HeaderBrick != null)
		{
			Vector3 t = SubModelEditingManager.Instance.ParentCombinedTransformMatrix.MultiplyPoint3x4(SelectionManager.Instance.HeaderBrick.getCenter());
			Quaternion r = Matrix4x4Utility.GetQuaternionFromTransformMatrix(SubModelEditingManager.Instance.ParentCombinedTransformMatrix) * SelectionManager.Instance.HeaderBrick.Rotation;
			setTargetTransform(t, r);
		}
		current = this;
	}

	void OnDestroy() {
		SelectionManager.Instance.onChangeHeaderBrick -= OnUpdateHeaderBrick;
	}

	/// <summary>
	/// DestroyImmediate runs OnDestroy at once, which unsubscribes from the selection manager.
	/// current is cleared either way, so the next Instance access builds a new gizmo.
	/// </summary>
	public static void Destroy() {
		if(IsInstantiated) {
			current.IsDestroyed = true;
			DestroyImmediate( current.gameObject );
		}
		current = null;
	}
}
