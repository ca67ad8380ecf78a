/*
 * Implements a hinge connection point. It matches another connectivity when the two directions are
 * parallel or, for a hinge that is not oriented, anti-parallel, and it rejects pairs whose cosine
 * is approximately zero. It stores rotation limits, flip limits, an orientation flag and a tag;
 * setters ignore writes while ReadOnly, and CopyInto copies all of them after the base copy
 * succeeds. GetRotationForConnection aligns either the local direction or its negation with the
 * target. GetTransformMatrixForConnection then places the part, validates the placement and
 * returns it relative to the parent's initial transform.
 */
using Studio.Common;
using UnityEngine;
using static Studio.Common.Math;

namespace Studio.Connectivity
{
	public class Hinge : Connectivity<Hinge>
	{
		public float FlipLimitMax
		{
			get => _flipLimitMax;
			set
			{
				if (ReadOnly)
				{
					return;
				}
				_flipLimitMax = value;
			}
		}

		public float FlipLimitMin
		{
			get => _flipLimitMin;
			set
			{
				if (ReadOnly)
				{
					return;
				}
				_flipLimitMin = value;
			}
		}

		public float LimitMax
		{
			get => _limitMax;
			set
			{
				if (ReadOnly)
				{
					return;
				}
				_limitMax = value;
			}
		}

		public float LimitMin
		{
			get => _limitMin;
			set
			{
				if (ReadOnly)
				{
					return;
				}
				_limitMin = value;
			}
		}

		public bool IsOriented
		{
			get => _isOriented;
			set
			{
				if (ReadOnly)
				{
					return;
				}
				_isOriented = value;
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

		public override ConnectivityType ConnectivityType => ConnectivityType.Hinge;

		private float _flipLimitMax;
		private float _flipLimitMin;
		private float _limitMax;
		private float _limitMin;
		private bool _isOriented;
		private string _tag;

		/// <summary>
		/// Copies base data, the limits, IsOriented and Tag.
		/// </summary>
		public override bool CopyInto(Hinge destination)
		{
			if (!base.CopyInto(destination))
			{
				return false;
			}

			destination._flipLimitMax = _flipLimitMax;
			destination._flipLimitMin = _flipLimitMin;
			destination._limitMax = _limitMax;
			destination._limitMin = _limitMin;
			destination._isOriented = _isOriented;
			destination._tag = _tag;
			return true;
		}

		public override bool IsConnectableWithRotation(IConnectivity toConn, float angleThresholdInDegree)
		{
			if (!this.IsConnectable(toConn))
			{
				return false;
			}

			var minCosValue = Mathf.Cos(angleThresholdInDegree * Mathf.Deg2Rad);

			var cosValue = Vector3.Dot(DirectionVector, toConn.DirectionVector);
			// Oriented hinges must be within the threshold angle of the target. Example: 30° needs
			// a dot above about 0.866.
			if (_isOriented && cosValue < minCosValue)
			{
				return false;
			}

			// A non-oriented hinge with a negative cosine gets past the check above. Acceptance
			// then rests only on the cosine not being approximately zero, with minCosValue passed
			// as IsApproximate's third argument.
			return !Common.Math.IsApproximate(cosValue, 0, minCosValue);
		}

		public override bool IsConnectableWithRotation(Quaternion testQuaternionOfPart, IConnectivity toConn)
		{
			if (!this.IsConnectable(toConn))
			{
				return false;
			}

			var cosValue = Vector3.Dot(testQuaternionOfPart * LocalDirectionVector, toConn.DirectionVector);
			// 1e-06 is the cosine of just under 90°, so an oriented hinge needs directions less
			// than a right angle apart.
			if (_isOriented && cosValue < 1e-06f)
			{
				return false;
			}

			return !Common.Math.IsApproximate(cosValue, 0);
		}

		public override bool IsConnectableWithTransform(IConnectivity toConn)
		{
			if (!this.IsConnectable(toConn))
			{
				return false;
			}

			var cosValue = Vector3.Dot(DirectionVector, toConn.DirectionVector);
			// For oriented hinges, 0.9999 allows about 0.8° of misalignment.
			if (_isOriented && cosValue < 0.9999f)
			{
				return false;
			}

			if (Common.Math.IsApproximate(cosValue, 0, 0.9999f))
			{
				return false;
			}

			return (toConn.Position - Position).magnitude <= GridType.Fine.UnitValueXZ();
		}

		public override bool IsConnectableWithTransform(Matrix4x4 testTransformOfPart, IConnectivity toConn)
		{
			if (!this.IsConnectable(toConn))
			{
				return false;
			}

			var cosValue = Vector3.Dot(testTransformOfPart.MultiplyVector(LocalDirectionVector), toConn.DirectionVector);
			if (_isOriented && cosValue < 0.9999f)
			{
				return false;
			}

			if (Common.Math.IsApproximate(cosValue, 0, 0.9999f))
			{
				return false;
			}

			// Measures only the signed offset along the part's transformed direction, so sideways
			// distance is not limited. Example: a target 5 units to the side with no offset along
			// the axis gives 0 and passes.
			return Vector3.Dot(toConn.Position - testTransformOfPart.MultiplyPoint3x4(LocalPosition), testTransformOfPart.MultiplyVector(LocalDirectionVector)) <= GridType.Fine.UnitValueXZ();
		}

		public override ConnectivityTestResult GetTransformMatrixForConnection(Camera camera, float screenDepthDiff, Matrix4x4 parentInitialTransform, Matrix4x4 parentCombinedTransform, IConnectivity toConn)
		{
			var connectivityTestResult = new ConnectivityTestResult() { ConnectedFrom = this, ConnectedTo = toConn, IsSuccess = true };
			var parentInitialQuaternion = Matrix4x4Utility.GetQuaternionFromTransformMatrix(parentInitialTransform);
			var quaternionApply = GetRotationForConnection(parentInitialQuaternion, toConn);
			var newCombinedQuaternion = quaternionApply * parentInitialQuaternion;
			// Solves the position so that LocalPosition under the new orientation lands on the
			// target's position.
			var newCombinedPosition = toConn.Position - newCombinedQuaternion * LocalPosition;
			connectivityTestResult.NewTransform = Matrix4x4.TRS(newCombinedPosition, newCombinedQuaternion, Vector3.one);
			// Validates the pose just built with the axial distance check above.
			if (!IsConnectableWithTransform(connectivityTestResult.NewTransform, toConn))
			{
				connectivityTestResult.IsSuccess = false;
			}
			else
			{
				// On success the result is expressed relative to the initial pose; on failure
				// NewTransform keeps the absolute pose.
				connectivityTestResult.NewTransform *= parentInitialTransform.inverse;
			}

			return connectivityTestResult;
		}

		public override Quaternion GetRotationForConnection(Quaternion initialPartQuaternion, IConnectivity toConn)
		{
			// The part's hinge direction in world orientation, before any connection rotation is
			// applied.
			var initialQuaternionApply = initialPartQuaternion * LocalDirectionVector;
			var forwardQuaternion = Quaternion.FromToRotation(initialQuaternionApply, toConn.DirectionVector);

			if (_isOriented)
			{
				// Oriented hinges always turn their own direction onto the target; flipping is not
				// allowed.
				return forwardQuaternion;
			}

			// The alternative maps the reversed direction onto the target, which flips the part
			// end over end.
			var opponentQuaternion = Quaternion.FromToRotation(-initialQuaternionApply, toConn.DirectionVector);
			
			// Picks the rotation that moves the current direction least. Example: if the direction
			// already points opposite the target, the forward rotation turns it 180° and moves it
			// by 2 (for a unit vector), while the opponent rotation is the identity and moves it
			// by 0, so the opponent is chosen. On a tie the opponent is also chosen.
			if ((forwardQuaternion * initialQuaternionApply - initialQuaternionApply).magnitude < (opponentQuaternion * initialQuaternionApply - initialQuaternionApply).magnitude)
			{
				return forwardQuaternion;
			}
			else
			{
				return opponentQuaternion;
			}
		}
	}
}
