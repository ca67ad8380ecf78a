/*
 * Holds a connector's matrix relative to its parent part and lazily derives local and world
 * position, direction (the matrix's up axis) and forward (its forward axis). Each is cached, with
 * Vector3.zero meaning not yet computed. Setting TransformMatrix clears the local caches and
 * refreshes the world ones from the parent. After the parent moves,
 * UpdateConnectivityOrientationInfo has to run again, because the getters keep returning non-zero
 * cached world values. The class also supplies the default pairing rule (same ConnectivityType,
 * SubTypes 2k and 2k+1) and default placement that aligns the connector axis with the target's and
 * translates it onto the target point.
 */
using System.Collections.Generic;
using Studio.Common;
using UnityEngine;
using static Studio.Common.Math;

namespace Studio.Connectivity
{
	public abstract class Connectivity : IConnectivity
	{
		public bool ReadOnly;
		public bool IsAlreadyConnected;
		public IConnectivity ConnectedConnectivity;

		/// <summary>
		/// Falls back to this connector when none was assigned.
		/// </summary>
		public IConnectivity OriginalConnectivity { get => _originalConnectivity ?? this; set => _originalConnectivity = value; }

		public ITransformable ParentTransformable { get; set; }

		public ITransformable OriginalParentTransformable { get; set; }

		public virtual PhysicsType PhysicsType => PhysicsType.Connectivity;

		public virtual ConnectivityType ConnectivityType { get; }

		public Matrix4x4 TransformMatrix
		{
			get => _transformMatrix;
			set
			{
				_transformMatrix = value;

				// Local caches are zeroed before UpdateConnectivityOrientationInfo, which reads
				// LocalPosition, LocalDirectionVector and LocalForward; otherwise it would rebuild
				// the world values from the old matrix.
				_cachedLocalPosition = Vector3.zero;
				_cachedLocalFrontDirectionVector = Vector3.zero;
				_cachedLocalDirectionVector = Vector3.zero;

				UpdateConnectivityOrientationInfo();
			}
		}

		public virtual Vector3 LocalPosition
		{
			get
			{
				// Zero marks "not cached", so a connector at exactly the local origin recomputes
				// on every read.
				if (_cachedLocalPosition == Vector3.zero)
				{
					_cachedLocalPosition = _transformMatrix.GetColumn(3);
				}

				return _cachedLocalPosition;
			}
		}

		public virtual Vector3 Position
		{
			get
			{
				// Without a parent the world position equals the local one. In this class only
				// UpdateConnectivityOrientationInfo and CopyInto overwrite this cache.
				if (_cachedPosition == Vector3.zero)
				{
					_cachedPosition = ParentTransformable != null ? ParentTransformable.TransformMatrix.MultiplyPoint3x4(LocalPosition) : LocalPosition;
				}

				return _cachedPosition;
			}
		}

		public virtual float Length
		{
			get => _length;
			set
			{
				if (ReadOnly)
				{
					return;
				}

				_length = value;
			}
		}

		public virtual Vector3 LocalDirectionVector
		{
			get
			{
				if (_cachedLocalDirectionVector == Vector3.zero)
				{
					_cachedLocalDirectionVector = _transformMatrix.MultiplyVector(Vector3.up);
				}

				return _cachedLocalDirectionVector;
			}
			// A value set here lasts until TransformMatrix is next assigned, which zeroes this
			// cache.
			set => _cachedLocalDirectionVector = value;
		}

		public virtual Vector3 DirectionVector
		{
			get
			{
				if (_cachedDirectionVector == Vector3.zero)
				{
					// The world direction is normalized, so a scaled parent still yields a unit
					// vector; the local direction is not normalized.
					_cachedDirectionVector = ParentTransformable != null ? ParentTransformable.TransformMatrix.MultiplyVector(LocalDirectionVector).normalized : LocalDirectionVector;
				}

				return _cachedDirectionVector;
			}
		}

		public virtual Vector3 LocalForward
		{
			get
			{
				if (_cachedLocalFrontDirectionVector == Vector3.zero)
				{
					_cachedLocalFrontDirectionVector = _transformMatrix.MultiplyVector(Vector3.forward);
				}

				return _cachedLocalFrontDirectionVector;
			}
			set => _cachedLocalFrontDirectionVector = value;
		}

		public virtual Vector3 Forward
		{
			get
			{
				if (_cachedFrontDirectionVector == Vector3.zero)
				{
					// The getter stores the unnormalized product, whereas
					// UpdateConnectivityOrientationInfo stores a normalized one.
					_cachedFrontDirectionVector = ParentTransformable != null ? ParentTransformable.TransformMatrix.MultiplyVector(LocalForward) : LocalForward;
				}

				return _cachedFrontDirectionVector;
			}
		}

		public virtual int SubType { get => _subType; set => _subType = value; }

		public string FileName { get => _fileName; set => _fileName = value; }

		private IConnectivity _originalConnectivity;
		private Vector3 _cachedDirectionVector = Vector3.zero;
		private Vector3 _cachedLocalDirectionVector = Vector3.zero;
		private Vector3 _cachedFrontDirectionVector = Vector3.zero;
		private Vector3 _cachedLocalFrontDirectionVector = Vector3.zero;
		protected float _length;
		protected Vector3 _cachedPosition = Vector3.zero;
		protected Vector3 _cachedLocalPosition = Vector3.zero;

		protected Matrix4x4 _transformMatrix;
		protected string _fileName;
		protected int _subType;
		private ConnectivityType _connectivityType;

		private Dictionary<IConnectivity, bool> _connectedConnectivitiesMap;

		protected Connectivity()
		{
			_transformMatrix = Matrix4x4.identity;
			// Leaves the world direction uncached, so it is derived from the local axis on first
			// read.
			_cachedDirectionVector = Vector3.zero;
		}

		/// <summary>
		/// Copies the parent links, matrix, every cached vector, file name, SubType and type, so
		/// the copy needs no recomputation. ReadOnly, the connection fields, _length and
		/// OriginalConnectivity are not copied.
		/// </summary>
		public virtual bool CopyInto(IConnectivity dest)
		{
			var destination = dest as Connectivity;

			if (destination == null)
			{
				return false;
			}

			destination.ParentTransformable = this.ParentTransformable;
			destination.OriginalParentTransformable = this.OriginalParentTransformable;

			destination._cachedDirectionVector = this._cachedDirectionVector;
			destination._cachedLocalDirectionVector = this._cachedLocalDirectionVector;
			destination._cachedFrontDirectionVector = this._cachedFrontDirectionVector;
			destination._cachedLocalFrontDirectionVector = this._cachedLocalFrontDirectionVector;
			destination._cachedPosition = this._cachedPosition;
			destination._cachedLocalPosition = this._cachedLocalPosition;

			destination._transformMatrix = this._transformMatrix;
			destination._fileName = this._fileName;
			destination._subType = this._subType;
			destination._connectivityType = this._connectivityType;

			return true;
		}

		public virtual void UpdateConnectivityOrientationInfo()
		{
			if (ParentTransformable == null)
			{
				return;
			}
			UpdateConnectivityOrientationInfo(ParentTransformable.TransformMatrix);
		}

		/// <summary>
		/// Without a parent nothing is updated, even when a matrix is passed; with one, the given
		/// matrix replaces the parent's for this computation.
		/// </summary>
		public virtual void UpdateConnectivityOrientationInfo(Matrix4x4 newTransform)
		{
			if (ParentTransformable == null)
			{
				return;
			}
			_cachedPosition = newTransform.MultiplyPoint3x4(LocalPosition);
			_cachedDirectionVector = newTransform.MultiplyVector(LocalDirectionVector).normalized;
			_cachedFrontDirectionVector = newTransform.MultiplyVector(LocalForward).normalized;
		}

		public virtual bool IsConnectable(IConnectivity other)
		{
			return IsConnectable(this, other);
		}

		public virtual bool IsConnectable(Matrix4x4 testPartTransformMatrix, List<IConnectivity> toConnectors)
		{
			return false;
		}

		/// <summary>
		/// Uses a 45.57 degree threshold through the virtual overload. In this class that overload
		/// and the other checks return false until a connector type overrides them.
		/// </summary>
		public virtual bool IsConnectableWithRotation(IConnectivity toConnector)
		{
			return IsConnectableWithRotation(toConnector, 45.57f);
		}

		public virtual bool IsConnectableWithRotation(IConnectivity toConnector, float angleThresholdInDegree)
		{
			return false;
		}

		public virtual bool IsConnectableWithRotation(Quaternion testPartQuaternion, IConnectivity toConnector)
		{
			return false;
		}

		public virtual bool IsConnectableWithTransform(IConnectivity toConnector)
		{
			return false;
		}

		public virtual bool IsConnectableWithTransform(Matrix4x4 testPartTransformMatrix, IConnectivity toConnector)
		{
			return false;
		}

		public virtual Quaternion GetRotationForConnection(Quaternion initialPartQuaternion, IConnectivity toConn)
		{
			// The shortest rotation that turns the connector axis, as oriented by
			// initialPartQuaternion, onto the target's world direction.
			return Quaternion.FromToRotation(initialPartQuaternion * LocalDirectionVector, toConn.DirectionVector);
		}

		public virtual ConnectivityTestResult GetTransformMatrixForConnection(Camera camera, float screenDepthDiff, Matrix4x4 parentInitialTransform, Matrix4x4 parentCombinedTransform, IConnectivity toConn)
		{
			var connectivityTestResult = new ConnectivityTestResult() { ConnectedFrom = this, ConnectedTo = toConn };

			// Camera, depth and combined transform are ignored. The placement rotates by the
			// aligning rotation after the initial one and translates the connector onto the
			// target, then multiplies by the inverse initial transform.
			if (!this.IsConnectableWithRotation(toConn))
			{
				return connectivityTestResult;
			}

			var parentInitialQuaternion = Matrix4x4Utility.GetQuaternionFromTransformMatrix(parentInitialTransform);
			var quaternionApply = GetRotationForConnection(parentInitialQuaternion, toConn);
			var newCombinedQuaternion = quaternionApply * parentInitialQuaternion;
			var newTransformMatrix = Matrix4x4.TRS(toConn.Position - newCombinedQuaternion * LocalPosition, newCombinedQuaternion, Vector3.one);
			newTransformMatrix *= parentInitialTransform.inverse;

			connectivityTestResult.IsSuccess = true;
			connectivityTestResult.NewTransform = newTransformMatrix;

			return connectivityTestResult;
		}

		public virtual ConnectivityTestResult GetTransformMatrixForConnection(IConnectivity firstTargetConnectivity, Vector3 firstSourceOffset, Vector3 firstTargetOffset, IConnectivity secondSourceConnectivity, IConnectivity secondTargetConnectivity, Vector3 secondSourceOffset, Vector3 secondTargetOffset, float distanceTolerance = 1)
		{
			var connectivityTestResult = new ConnectivityTestResult() { ConnectedFrom = this, ConnectedTo = firstTargetConnectivity, IsSuccess = false };

			if (!IsConnectable(firstTargetConnectivity))
			{
				return connectivityTestResult;
			}

			// The span between the two source points (offsets included) must match the span
			// between the two target points within distanceTolerance. E.g. 10 against 10.5 passes
			// with the default 1, while 10 against 11.2 fails.
			var firstCenterOffsetSourceToTarget = (secondSourceConnectivity.Position + secondSourceOffset) - (Position + firstSourceOffset);
			var secondCenterOffsetSourceToTarget = (secondTargetConnectivity.Position + secondTargetOffset) - (firstTargetConnectivity.Position + firstTargetOffset);

			if (UnityEngine.Mathf.Abs(firstCenterOffsetSourceToTarget.magnitude - secondCenterOffsetSourceToTarget.magnitude) > distanceTolerance)
			{
				return connectivityTestResult;
			}

			// Requires ParentTransformable; its rotation is the reference the first move is
			// measured from.
			var firstRef_quaternion = Matrix4x4Utility.GetQuaternionFromTransformMatrix(ParentTransformable.TransformMatrix); // part init

			// first move
			var firstManualTransformResult = this.GetTransformMatrixForConnection(firstTargetConnectivity, firstSourceOffset, firstTargetOffset);
			if (!firstManualTransformResult.IsSuccess)
			{
				return connectivityTestResult;
			}
			var firstManualTransform = firstManualTransformResult.NewTransform;

			// The rotation added by the first move, obtained by removing the reference rotation
			// from the result's rotation.
			var firstQuaternion = firstManualTransform.rotation * Quaternion.Inverse(firstRef_quaternion); // rotation by firstManualTransform

			var firstQuaternionAppliedRef_directionVector = (firstQuaternion * firstRef_quaternion * LocalDirectionVector).normalized;

			var firstQuaternionAppliedRef_toXZ = Quaternion.FromToRotation(firstQuaternionAppliedRef_directionVector, Vector3.up); // turn ref direction vector toward up

			var firstQuaternionAppliedRef_firstCenterOffsetSourceToTarget = firstQuaternion * firstCenterOffsetSourceToTarget; // get direction for rotation;

			// Both spans lose their component along the aligned axis and are turned so that axis
			// points up, leaving vectors in the XZ plane, so the rotation between them is a turn
			// about Y.
			var firstCombine_quaternion = firstQuaternionAppliedRef_toXZ * (firstQuaternionAppliedRef_firstCenterOffsetSourceToTarget - firstQuaternionAppliedRef_directionVector * Vector3.Dot(firstQuaternionAppliedRef_firstCenterOffsetSourceToTarget, firstQuaternionAppliedRef_directionVector));
			var firstCombine_secondCenterOffsetSourceToTarget = firstQuaternionAppliedRef_toXZ * (secondCenterOffsetSourceToTarget - firstQuaternionAppliedRef_directionVector * Vector3.Dot(secondCenterOffsetSourceToTarget, firstQuaternionAppliedRef_directionVector));

			var secondQuaternion = Quaternion.FromToRotation(firstCombine_quaternion, firstCombine_secondCenterOffsetSourceToTarget); // find rotation based on cross of quarternion's direction vectors

			// second move	
			var rotationApply = Quaternion.AngleAxis(secondQuaternion.eulerAngles.y, firstQuaternionAppliedRef_directionVector);
			// That Y Euler angle becomes a spin about the aligned axis applied after the first
			// move. The part is then positioned so the first source point, offset included, lands
			// on the first target point.
			var combinedQuaternion = rotationApply * firstQuaternion * firstRef_quaternion;
			var secondManualTransform = Matrix4x4.TRS(firstTargetConnectivity.Position + firstTargetOffset - (combinedQuaternion * (LocalPosition + (Quaternion.Inverse(firstRef_quaternion) * firstSourceOffset))), combinedQuaternion, Vector3.one);

			// The result is absolute; it is not multiplied by the inverse initial transform.
			connectivityTestResult.IsSuccess = true;
			connectivityTestResult.NewTransform = secondManualTransform;

			return connectivityTestResult;
		}


		public virtual ConnectivityTestResult GetTransformMatrixForConnection(IConnectivity toConn, Vector3 fromOffset, Vector3 toOffset)
		{
			var connectivityTestResult = new ConnectivityTestResult() { ConnectedFrom = this, ConnectedTo = toConn };

			if (!this.IsConnectableWithRotation(toConn))
			{
				return connectivityTestResult;
			}

			// Requires ParentTransformable. fromOffset is turned into part space by the inverse
			// current rotation and carried by the new one, so the point at fromOffset from this
			// connector ends at toOffset from the target.
			var parentInitialQuaternion = Matrix4x4Utility.GetQuaternionFromTransformMatrix(ParentTransformable.TransformMatrix);
			var quaternionApply = GetRotationForConnection(parentInitialQuaternion, toConn);
			var newCombinedQuaternion = quaternionApply * parentInitialQuaternion;
			var newTransformMatrix = Matrix4x4.TRS(toConn.Position + toOffset - newCombinedQuaternion * (LocalPosition + (Quaternion.Inverse(parentInitialQuaternion) * fromOffset)), newCombinedQuaternion, Vector3.one);

			connectivityTestResult.IsSuccess = true;
			connectivityTestResult.NewTransform = newTransformMatrix;

			return connectivityTestResult;
		}

		public virtual ConnectivityTestResult GetTransformMatrixForConnection(IConnectivity toConn)
		{
			var connectivityTestResult = new ConnectivityTestResult() { ConnectedFrom = this, ConnectedTo = toConn };

			if (!this.IsConnectableWithRotation(toConn))
			{
				return connectivityTestResult;
			}

			var parentInitialQuaternion = Matrix4x4Utility.GetQuaternionFromTransformMatrix(ParentTransformable.TransformMatrix);
			var quaternionApply = GetRotationForConnection(parentInitialQuaternion, toConn);
			var newCombinedQuaternion = quaternionApply * parentInitialQuaternion;
			var newTransformMatrix = Matrix4x4.TRS(toConn.Position - newCombinedQuaternion * LocalPosition, newCombinedQuaternion, Vector3.one);

			connectivityTestResult.IsSuccess = true;
			connectivityTestResult.NewTransform = newTransformMatrix;

			return connectivityTestResult;
		}

		/// <summary>
		/// Connectors pair only with the same ConnectivityType and SubTypes forming an even/odd
		/// couple; e.g. 4 and 5 connect in either order, while 5 and 6 or 4 and 4 do not.
		/// </summary>
		public static bool IsConnectable(IConnectivity conn1, IConnectivity conn2)
		{
			if (conn1.ConnectivityType != conn2.ConnectivityType)
				return false;

			if (conn1.SubType % 2 == 0 && conn1.SubType + 1 == conn2.SubType)
			{
				return true;
			}
			else if (conn2.SubType % 2 == 0 && conn2.SubType + 1 == conn1.SubType)
			{
				return true;
			}

			return false;
		}
	}
}
