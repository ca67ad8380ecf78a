/*
 * A grid cell of connection points inside a parent connectivity. Row and column indices place it
 * on a 10-unit lattice in the parent's local space, while direction, forward, transform and
 * subtype are read from, or written through to, the parent. It caches its world position, which
 * the orientation update methods refresh. IsConnectable rejects Stud–Stud and non-Stud–Hole pairs
 * and then decides by occupied area and altitude codes; the rotation and transform checks layer
 * direction and distance tests on top of it. The GetTransformMatrixForConnection overloads compute
 * a part transform that lands this cell on a target.
 */
using System;
using Studio.Common;
using UnityEngine;
using Math = System.Math;

namespace Studio.Connectivity
{
	public class MatrixItem : IConnectivity
	{
		/// <summary>
		/// Vector3.zero doubles as "not cached", so a world position exactly at the origin is
		/// recomputed on every read of Position. The value is written only by Position, the two
		/// orientation update methods and CopyInto; moving the parent without calling an update
		/// leaves the old value in place.
		/// </summary>
		private Vector3 _cachedPosition = Vector3.zero;

		#region IConnectivity

		public float Length
		{
			get { return 0; }
		}

		public PhysicsType PhysicsType {
			get {
				return PhysicsType.MatrixItem;
			}
		}

		public int SubType
		{
			get { return ParentConnectivity.SubType; }
		}

		/// <summary>
		/// The setter discards the value; the getter always reports this item.
		/// </summary>
		public IConnectivity OriginalConnectivity { get { return this; } set { } }

		public ITransformable ParentTransformable {
			// Null-safe: returns null when there is no parent. The null checks in Position and
			// UpdateConnectivityOrientationInfo rely on this.
			get { return ParentConnectivity?.ParentTransformable; }
			set { }
		}

		public ITransformable OriginalParentTransformable {
			get { return ParentConnectivity.OriginalParentTransformable; }
			set { }
		}

		public Vector3 LocalDirectionVector {
			get { return ParentConnectivity.LocalDirectionVector; }
			// Writes land on the parent, so they also show in every MatrixItem holding the same
			// parent reference, such as copies made by CopyInto.
			set { ParentConnectivity.LocalDirectionVector = value; }
		}

		public Vector3 DirectionVector => ParentConnectivity.DirectionVector;

		public Vector3 LocalForward {
			get { return ParentConnectivity.LocalForward; }
			set { ParentConnectivity.LocalForward = value; }
		}

		public Vector3 Forward => ParentConnectivity.Forward;

		public ConnectivityType ConnectivityType {
			get { return ParentConnectivity.ConnectivityType; }
		}

		public Matrix4x4 TransformMatrix {
			get {
				return ParentConnectivity.TransformMatrix;
			}
			// Writes through to the parent and then refreshes the cached position via the
			// parameterless update.
			set {
				ParentConnectivity.TransformMatrix = value;
				UpdateConnectivityOrientationInfo();
			}
		}

		public Vector3 Position
		{
			get
			{
				if (_cachedPosition != Vector3.zero)
				{
					return _cachedPosition;
				}
				
				if (ParentTransformable != null && ParentConnectivity != null)
				{
					var matrix = ParentTransformable.TransformMatrix;
					// Built from the inside out: LocalPosition is taken into the parent's frame
					// via its TransformMatrix, then into the world via the owning transformable's
					// matrix.
					_cachedPosition = matrix.MultiplyPoint3x4(ParentConnectivity.TransformMatrix.MultiplyPoint3x4(LocalPosition));
				}
				else
				{
					// Without a parent or transformable, the local grid position is cached as is.
					_cachedPosition = LocalPosition;
				}
				
				return _cachedPosition;
			}
		}

		public Vector3 LocalPosition {
			// Row maps to x and column to z at 10 units per step, with y fixed at 0: row 2, column
			// 3 gives (20, 0, 30).
			get { return new Vector3(RowIndex * k_DimensionOffset, 0, ColumnIndex * k_DimensionOffset); }
		}

		public IConnectivity ParentConnectivity { get; private set; }

		/// <summary>
		/// On the Stud side of IsConnectable this code selects the rule; on the other side it is
		/// the value tested.
		/// </summary>
		public int Altitude;
		public int OriginalOccupiedArea;
		/// <summary>
		/// Read only by IsConnectable, where the Stud-side item needs at least 4.
		/// </summary>
		public int OccupiedArea;
		public int ColumnIndex;
		public int RowIndex;

		private const float k_DimensionOffset = 10;

		public MatrixItem()
		{
			Altitude = OriginalOccupiedArea = 0;
			ParentConnectivity = null;
		}

		public MatrixItem(IConnectivity parent)
            : this()
        {
            ParentConnectivity = parent;
		}

		/// <summary>
		/// Does not chain to the parameterless constructor. CopyInto sets every field, including
		/// the parent, and a non-null parent argument then replaces the copied one.
		/// </summary>
		public MatrixItem(MatrixItem original, IConnectivity parent = null)
		{
			original.CopyInto(this);
			if (parent != null)
			{
				ParentConnectivity = parent;
			}
		}

		/// <summary>
		/// Copies field by field, including the cached position. The parent is shared by reference,
		/// not cloned. A destination that is not a MatrixItem returns false and stays untouched.
		/// </summary>
		public bool CopyInto(IConnectivity destination)
		{
			var matrixItemDest = destination as MatrixItem;
			
			if (matrixItemDest == null)
			{
				return false;
			}
			
			matrixItemDest._cachedPosition = _cachedPosition;
			matrixItemDest.ParentConnectivity = ParentConnectivity;
			matrixItemDest.Altitude = Altitude;
			matrixItemDest.OriginalOccupiedArea = OriginalOccupiedArea;
			matrixItemDest.OccupiedArea = OccupiedArea;
			matrixItemDest.ColumnIndex = ColumnIndex;
			matrixItemDest.RowIndex = RowIndex;
			
			return true;
		}

		public void UpdateConnectivityOrientationInfo()
		{
			// No-op when no transformable is reachable through the parent, which includes having
			// no parent.
			if (ParentTransformable == null)
			{
				return;
			}
			UpdateConnectivityOrientationInfo(ParentTransformable.TransformMatrix);
		}

		/// <summary>
		/// Unlike UpdateMatrixOrientationInfo, this also passes the transform to the parent first,
		/// so the cache is computed after the parent's own update.
		/// </summary>
		public void UpdateConnectivityOrientationInfo(Matrix4x4 newTransform)
		{
			if (ParentConnectivity is null)
			{
				return;
			}
			
			ParentConnectivity.UpdateConnectivityOrientationInfo(newTransform);

			_cachedPosition = newTransform.MultiplyPoint3x4(ParentConnectivity.TransformMatrix.MultiplyPoint3x4(LocalPosition));
		}
		
		/// <summary>
		/// Recomputes only this item's cached world position and leaves the parent untouched.
		/// </summary>
		public void UpdateMatrixOrientationInfo(Matrix4x4 newTransform)
		{
			if (ParentConnectivity is null)
			{
				return;
			}
			
			_cachedPosition = newTransform.MultiplyPoint3x4(ParentConnectivity.TransformMatrix.MultiplyPoint3x4(LocalPosition));
		}

		public bool IsConnectable(IConnectivity other)
		{
			MatrixItem toMatrixItem = other as MatrixItem;
            if (this.ParentConnectivity is null)
            {
                UnityEngine.Debug.Log("parent is null");
                return false;
            }

            if (toMatrixItem?.ParentConnectivity == null)
			{
				return false;
			}
			// One side must sit on a Stud and the other must not. Stud to stud and non-stud to
			// Hole are both rejected. Despite the names, structureType ends up holding the Stud
			// side's item and stud the other side's, from either caller.
			MatrixItem structureType = null;
			MatrixItem stud = null;
			if (ParentConnectivity is Stud)
			{
				if (toMatrixItem.ParentConnectivity is Stud)
				{
					return false;
				}
				structureType = this;
				stud = toMatrixItem;
			}
			else
			{
				// When this side is not on a Stud, only a Hole parent on the other side is
				// rejected here; the other side's item then plays the Stud-side role below.
				if (toMatrixItem.ParentConnectivity is Hole)
				{
				    return false;
				}
				structureType = toMatrixItem;
				stud = this;
			}

			// The Stud side needs at least 4 occupied area before any altitude rule applies.
			if (structureType.OccupiedArea < 4)
			{
				return false;
			}
			var matrixType = structureType.Altitude;
			// The Stud side's altitude (StudMatrixItemType) picks the rule, as in
			// CreateMatrixItemTestCasesJob: -2 accepts any altitude on the other side. Every value
			// not listed below rejects the connection.
			if (matrixType == -2)
			{
				return true;
			}
			// Examples: a Stud-side altitude of 3 accepts other-side altitudes 20 or 25 only, 10
			// accepts 10 or 20, and 20 accepts 10, 20 or 30.
			if (matrixType == 3)
			{
				var altitude = stud.Altitude;
				if (altitude == 20 || altitude == 25)
				{
					return true;
				}
				return false;
			}
			if (matrixType == 10)
			{
				var altitude = stud.Altitude;
				if (altitude == 10 || altitude == 20)
				{
					return true;
				}
				return false;
			}
			if (matrixType == 20)
			{
				var altitude = stud.Altitude;
				if (altitude == 10 || altitude == 20 || altitude == 30)
				{
					return true;
				}
				return false;
			}
			// The last three rules accept a single altitude each: 60 needs 20, while 40 and 50
			// need an equal altitude.
			if (matrixType == 60)
			{
				return stud.Altitude == 20;
			}
			if (matrixType == 40)
			{
				return stud.Altitude == 40;
			}
			if (matrixType == 50)
			{
				return stud.Altitude == 50;
			}
			return false;
		}

		public bool IsConnectableWithRotation(IConnectivity toMatrixItem)
		{
			// 45.57 degrees gives a cosine threshold of about 0.70, so directions up to roughly
			// that angle apart pass.
			return IsConnectableWithRotation(toMatrixItem, 45.57f);
		}
		
		public bool IsConnectableWithRotation(IConnectivity toMatrixItem, float angleThresholdInDegree)
		{
			if (!IsConnectable(toMatrixItem))
			{
				return false;
			}
			float threshold = Mathf.Cos(angleThresholdInDegree * Mathf.Deg2Rad);
			// Comparing the dot product with the cosine equals an angle test only when both
			// directions are unit length.
			return Vector3.Dot(DirectionVector, toMatrixItem.DirectionVector) >= threshold;
		}

		public bool IsConnectableWithRotation(Quaternion testQuaternionOfPart, IConnectivity toMatrixItem)
		{
			if (!IsConnectable(toMatrixItem))
			{
				return false;
			}
			else
			{
				// Here the threshold sits just above zero, so any direction less than about 90
				// degrees from the target, after rotation by the test orientation, passes.
				return Vector3.Dot(testQuaternionOfPart * LocalDirectionVector, toMatrixItem.DirectionVector) >= 0.000001f;
			}
		}
		
		public bool IsConnectableWithTransform(IConnectivity toMatrixItem)
		{
			if (!IsConnectableWithRotation(toMatrixItem))
			{
				return false;
			}
			// After the rotation check, the two world positions must lie within one fine-grid XZ
			// unit of each other.
			return (Position - toMatrixItem.Position).magnitude <= GridType.Fine.UnitValueXZ();
		}

		public bool IsConnectableWithTransform(Matrix4x4 testTransformOfPart, IConnectivity toMatrixItem)
		{
			if (!IsConnectableWithRotation(testTransformOfPart.GetQuaternionFromTransformMatrix(), toMatrixItem))
			{
				return false;
			}
			// Same distance test, with this item's world position recomputed from the test
			// transform instead of read from the cache.
			return (testTransformOfPart.MultiplyPoint3x4(ParentConnectivity.TransformMatrix.MultiplyPoint3x4(LocalPosition)) - toMatrixItem.Position).magnitude <= GridType.Fine.UnitValueXZ();
		}

		public ConnectivityTestResult GetTransformMatrixForConnection(IConnectivity toConn, Vector3 fromOffset, Vector3 toOffset)
		{
			// The offsets are ignored; this delegates to the single-target overload.
			return GetTransformMatrixForConnection(toConn);
		}

		public ConnectivityTestResult GetTransformMatrixForConnection(
			IConnectivity firstTargetConnectivity, Vector3 firstSourceOffset, Vector3 firstTargetOffset,
			IConnectivity secondSourceConnectivity, IConnectivity secondTargetConnectivity, Vector3 secondSourceOffset, Vector3 secondTargetOffset,
			float distanceTolerance = 1) {
			// Places the part so this item meets firstTargetConnectivity, while twisting it about
			// the connection axis so the second source lines up with the second target.
			var result = new ConnectivityTestResult {ConnectedFrom = this, ConnectedTo = firstTargetConnectivity, IsSuccess = false};
			
			if (!IsConnectable(firstTargetConnectivity)) { return result; }
			
			var initSourceConnnectivityDistance = secondSourceConnectivity.Position - Position;
			var initTargetConnectivityDistance = secondTargetConnectivity.Position - firstTargetConnectivity.Position;
			// The pairs fit only if both separations are about equal. For example, source points
			// 20 apart and targets 20.5 apart differ by 0.5, which is inside the default tolerance
			// of 1.
			var distanceAbs = Math.Abs(initSourceConnnectivityDistance.magnitude - initTargetConnectivityDistance.magnitude);
			if (distanceAbs > distanceTolerance) { return result; }
			
			// at this point, the lengths are compatible

			// 1.  Initial steps

			var initialOrientation = ParentTransformable.TransformMatrix.GetQuaternionFromTransformMatrix();
			// Snaps the first pair alone. Its rotation times the inverse of the initial
			// orientation isolates the rotation that the snap added.
			var connectResult = GetTransformMatrixForConnection(firstTargetConnectivity, firstSourceOffset, firstTargetOffset);
			if (!connectResult.IsSuccess) { return result; }
			var firstSourceConnectivityNewTransform = connectResult.NewTransform;
			var firstTargetOrientation = firstSourceConnectivityNewTransform.rotation * Quaternion.Inverse(initialOrientation);
			var firstTargetAxis = (firstTargetOrientation * initialOrientation * LocalDirectionVector).normalized;

			// 2. Compute projection

			// compute target rotation (this transform aligns world axis `firstTargetAxis` with `Vector3.up`).
			var targetRotation = Quaternion.FromToRotation(firstTargetAxis, Vector3.up);
			
			// 3. Rotate around `firstTargetAxis`, initDifference is first transformed, and computations are performed on initial found orientation and position
			Vector3 firstRotationResultOnOriginalSec = firstTargetOrientation * initSourceConnnectivityDistance; 
			// Both separation vectors lose their component along the axis and are rotated into the
			// horizontal plane, so the yaw between them is the remaining twist about the axis.
			Vector3 originalDifferenceAligned = targetRotation * (firstRotationResultOnOriginalSec - firstTargetAxis * Vector3.Dot(firstRotationResultOnOriginalSec, firstTargetAxis));
			Vector3 aTargetAligned = targetRotation * (initTargetConnectivityDistance - firstTargetAxis * Vector3.Dot(initTargetConnectivityDistance, firstTargetAxis));
			// eulerAngles.y lies between 0 and 360 degrees; AngleAxis treats 350 the same as -10.
			var alignmentDeviation = Quaternion.FromToRotation(originalDifferenceAligned, aTargetAligned).eulerAngles.y;
			var additionalRotation = Quaternion.AngleAxis(alignmentDeviation, firstTargetAxis);
			var targetOrientation = additionalRotation * firstTargetOrientation * initialOrientation;
			// The translation puts this item's point, rotated by the final orientation, exactly on
			// the first target.
			var newTransform = Matrix4x4.TRS(firstTargetConnectivity.Position - (targetOrientation * TransformMatrix.MultiplyPoint3x4(LocalPosition)), targetOrientation, Vector3.one);

			result.IsSuccess = true;
			result.NewTransform = newTransform;

			return result;
		}

		public ConnectivityTestResult GetTransformMatrixForConnection(Camera camera, float screenDepthOfToConn, Matrix4x4 parentInitialTransform, Matrix4x4 parentCombinedTransform, IConnectivity toConn)
		{
			var result = new ConnectivityTestResult {ConnectedFrom = this, ConnectedTo = toConn, IsSuccess = true};
			var initialProductOrientation = parentInitialTransform.GetQuaternionFromTransformMatrix();
			// Against a MatrixItem target, the orientation is snapped with the MatrixItem
			// overload; otherwise it is left unchanged. IsSuccess is always true.
			var newProductOrientation = toConn is MatrixItem ? GetRotationForConnection(initialProductOrientation, (MatrixItem)toConn) : initialProductOrientation;
			var newTransform = Matrix4x4.TRS(toConn.Position - (newProductOrientation * TransformMatrix.MultiplyPoint3x4(LocalPosition)), newProductOrientation, Vector3.one);
			// Multiplying by the inverse of parentInitialTransform returns the change from the
			// initial transform rather than an absolute transform.
			newTransform = newTransform * parentInitialTransform.inverse;
			result.NewTransform = newTransform;
			
			return result;
		}

		public ConnectivityTestResult GetTransformMatrixForConnection(IConnectivity toConn)
		{
			var result = new ConnectivityTestResult {ConnectedFrom = this, ConnectedTo = toConn, IsSuccess = true};
			var initialProductOrientation = ParentTransformable.TransformMatrix.GetQuaternionFromTransformMatrix();
			// toConn is typed IConnectivity here, so the general overload is chosen: only the
			// direction is aligned, and the forward axis is not snapped.
			var newProductOrientation = GetRotationForConnection(initialProductOrientation, toConn);
			var newTransform = Matrix4x4.TRS(toConn.Position - (newProductOrientation * TransformMatrix.MultiplyPoint3x4(LocalPosition)), newProductOrientation, Vector3.one);
			result.NewTransform = newTransform;

			return result;
		}

		public Quaternion GetRotationForConnection(Quaternion initialPartQuaternion, MatrixItem toMatrixItem)
		{
			// start off with rotation to make direction match
			Quaternion newProductOrientation =
				Quaternion.FromToRotation(initialPartQuaternion * LocalDirectionVector, toMatrixItem.DirectionVector) *
				initialPartQuaternion;

		    // world_localRight comes from Vector3.left; together with its negation and the forward
		    // axis and its negation, it forms four world-space candidates taken after the
		    // direction alignment.
		    var world_localRight = newProductOrientation * TransformMatrix.MultiplyVector(Vector3.left);
			var world_localLeft = -world_localRight;

			var world_localForward = newProductOrientation * TransformMatrix.MultiplyVector(Vector3.forward);
			var world_localBack = -world_localForward;

			var world_localUp = world_localForward;
			
			// Distance between vectors stands in for angle; for unit vectors, a smaller distance
			// means a smaller angle. Strict comparisons keep the earlier candidate on ties,
			// forward first.
			float angle = (world_localForward - toMatrixItem.Forward).magnitude;

			float testAngle = (world_localRight - toMatrixItem.Forward).magnitude;
			if (testAngle < angle)
			{
				world_localUp = world_localRight;
				angle = testAngle;
			}

			testAngle = (world_localLeft - toMatrixItem.Forward).magnitude;
			if (testAngle < angle)
			{
				world_localUp = world_localLeft;
				angle = testAngle;
			}

			testAngle = (world_localBack - toMatrixItem.Forward).magnitude;
			if (testAngle < angle)
			{
				world_localUp = world_localBack;
				angle = testAngle;
			}

			// Rotates the chosen candidate onto the target's Forward, applied on top of the
			// direction alignment.
			newProductOrientation =
				Quaternion.FromToRotation(world_localUp, toMatrixItem.Forward) *
				newProductOrientation;

			return newProductOrientation;
		}

		public Quaternion GetRotationForConnection(Quaternion initialPartQuaternion, IConnectivity toConn)
		{
			// start off with rotation to make direction match
			Quaternion newProductOrientation =
				Quaternion.FromToRotation(initialPartQuaternion * LocalDirectionVector, toConn.DirectionVector) *
				initialPartQuaternion;
			
			// Unlike Rail's override, the result already includes the initial orientation.
			return newProductOrientation;
		}

		#endregion
	}
}
