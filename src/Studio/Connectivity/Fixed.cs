/*
 * Implements a rigid connection point. It matches another connectivity only when their direction
 * vectors point the same way, and it places a part so that both its direction axis and its forward
 * axis match the target. The rotation checks compare a dot product with a threshold. The transform
 * checks also require near-parallel directions (dot of at least 0.9999) and a distance no larger
 * than one fine-grid XZ unit. GetTransformMatrixForConnection works out the rotation, solves the
 * position so the local point lands on the target, validates the result with the transform check,
 * and on success returns it relative to the parent's initial transform.
 */
using Studio.Common;
using UnityEngine;

namespace Studio.Connectivity
{
	public class Fixed : Connectivity<Fixed>
	{
		public int Axes
		{
			get => _axes;
			set
			{
				if (ReadOnly)
				{
					return;
				}
				_axes = value;
			}
		}

		public string Tag
		{
			get => _tag;
			set
			{
				if (ReadOnly)
				{
					return;
				}

				_tag = value;
			}
		}

		public override ConnectivityType ConnectivityType => ConnectivityType.Fixed;

		private int _axes;
		private string _tag;

		public override bool CopyInto(Fixed destination)
		{
			if (!base.CopyInto(destination))
			{
				return false;
			}

			destination._axes = this._axes;
			destination._tag = this._tag;

			return true;
		}

		public override bool IsConnectableWithRotation(IConnectivity toConnector)
		{
			// cos(89.99994°) is about 1.05e-6, so any two directions less than a right angle apart
			// pass. This matches the 1e-06 bound in the quaternion overload.
			return IsConnectableWithRotation(toConnector, 89.99994f);
		}


		public override bool IsConnectableWithRotation(IConnectivity toConn, float angleThresholdInDegree)
		{
			if (!this.IsConnectable(toConn))
			{
				return false;
			}

			// For unit vectors the dot product is the cosine of the angle between them, so
			// directions pass when they are closer than the threshold. Example: a threshold of 60°
			// gives 0.5, so directions 45° apart (dot ≈ 0.707) pass.
			var minCosValue = Mathf.Cos(angleThresholdInDegree * Mathf.Deg2Rad);

			return Vector3.Dot(DirectionVector, toConn.DirectionVector) > minCosValue;
		}

		public override bool IsConnectableWithRotation(Quaternion testQuaternionOfPart, IConnectivity toConn)
		{
			if (!this.IsConnectable(toConn))
			{
				return false;
			}

			// Applies the trial rotation to the local direction in place of the current pose. Any
			// angle under about 90° passes.
			return Vector3.Dot(testQuaternionOfPart * LocalDirectionVector, toConn.DirectionVector) > 1e-06f;
		}

		public override bool IsConnectableWithTransform(IConnectivity toConn)
		{
			if (!this.IsConnectable(toConn))
			{
				return false;
			}

			// 0.9999 allows roughly 0.8° of misalignment.
			if (Vector3.Dot(DirectionVector, toConn.DirectionVector) < 0.9999f)
			{
				return false;
			}

			// Full 3D distance, compared with the fine grid's XZ unit.
			return (toConn.Position - Position).magnitude <= GridType.Fine.UnitValueXZ();
		}

		public override bool IsConnectableWithTransform(Matrix4x4 testTransformOfPart, IConnectivity toConn)
		{
			if (!this.IsConnectable(toConn))
			{
				return false;
			}

			// MultiplyVector ignores translation, so only the trial rotation affects the direction
			// check.
			if (Vector3.Dot(testTransformOfPart.MultiplyVector(LocalDirectionVector), toConn.DirectionVector) < 0.9999f)
			{
				return false;
			}

			// MultiplyPoint3x4 includes translation, placing the local point where the trial
			// transform would put it.
			return (toConn.Position - testTransformOfPart.MultiplyPoint3x4(LocalPosition)).magnitude <= GridType.Fine.UnitValueXZ();
		}

		public override ConnectivityTestResult GetTransformMatrixForConnection(Camera camera, float screenDepthDiff, Matrix4x4 parentInitialTransform, Matrix4x4 parentCombinedTransform, IConnectivity toConn)
		{
			var connectivityTestResult = new ConnectivityTestResult() { ConnectedFrom = this, ConnectedTo = toConn, IsSuccess = true };
			// Rotation starts from the parent's initial orientation, not from its combined
			// transform.
			var parentInitialQuaternion = Matrix4x4Utility.GetQuaternionFromTransformMatrix(parentInitialTransform);
			var quaternionApply = GetRotationForConnection(parentInitialQuaternion, toConn);
			var newCombinedQuaternion = quaternionApply * parentInitialQuaternion;
			// Solves the position so that LocalPosition, rotated by the new orientation, lands
			// exactly on the target's position.
			var newCombinedPosition = toConn.Position - newCombinedQuaternion * LocalPosition;
			connectivityTestResult.NewTransform = Matrix4x4.TRS(newCombinedPosition, newCombinedQuaternion, Vector3.one);
			// Re-checks the pose just built, so a placement that is still misaligned is reported
			// as a failure.
			if (!IsConnectableWithTransform(connectivityTestResult.NewTransform, toConn))
			{
				connectivityTestResult.IsSuccess = false;
			}
			else
			{
				// On success, multiplying by the inverse of the initial transform expresses the
				// result as a change to the initial pose, so NewTransform * parentInitialTransform
				// gives the absolute pose. On failure, NewTransform keeps the absolute pose.
				connectivityTestResult.NewTransform *= parentInitialTransform.inverse;
			}

			return connectivityTestResult;
		}

		/// <summary>
		/// Fixed connectivities are rotated in two steps, applied separately:
		/// 1. LocalDirectionVector (Vector3.up) onto the target's direction vector
		/// 2. LocalForward (Vector3.forward) onto the target's forward
		/// </summary>
		public override Quaternion GetRotationForConnection(Quaternion initialPartQuaternion, IConnectivity toConn)
		{
			var quaternion = Quaternion.FromToRotation(initialPartQuaternion * LocalDirectionVector, toConn.DirectionVector);
			// The forward axis is taken after step 1 has been applied. In a quaternion product the
			// right-hand factor applies first, so the result is step 2 after step 1.
			quaternion = Quaternion.FromToRotation(quaternion * initialPartQuaternion * LocalForward, toConn.Forward) * quaternion;
			return quaternion;
		}
	}
}
