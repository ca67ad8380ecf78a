/*
 * A connectivity that accepts targets along its direction. The angle checks reject targets judged
 * perpendicular, and the transform checks add a limit on how far ahead along the rail's direction
 * the target may lie. Its GetRotationForConnection returns only the rotation still needed;
 * GetTransformMatrixForConnection applies that rotation to the initial orientation and then
 * validates the result.
 */
using Studio.Common;
using UnityEngine;

namespace Studio.Connectivity
{
	public class Rail : Connectivity<Rail>
	{
		public override ConnectivityType ConnectivityType
		{
			get
			{
				return ConnectivityType.Rail;
			}
		}

		public override bool CopyInto(Rail destination)
		{
			if (!base.CopyInto(destination))
			{
				return false;
			}
			
			// _length is copied only after the base copy succeeds; a failed base copy returns
			// false without touching it.
			destination._length = _length;
			
			return true;
		}

		public override bool IsConnectableWithRotation(IConnectivity toConnector)
		{
			// 89.99994 degrees has a cosine of about 0.000001, which becomes the margin passed to
			// Math.IsApproximate below.
			return IsConnectableWithRotation(toConnector, 89.99994f);
		}

		public override bool IsConnectableWithRotation(IConnectivity toConn, float angleThresholdInDegree)
		{
			if (!IsConnectable(toConn))
			{
				return false;
			}
			var threshold = Mathf.Cos(angleThresholdInDegree * Mathf.Deg2Rad);
			// Rejects directions whose dot product Math.IsApproximate judges equal to 0, using the
			// cosine as its third argument.
			return !Math.IsApproximate(Vector3.Dot(DirectionVector, toConn.DirectionVector), 0f, threshold);
		}

		public override bool IsConnectableWithRotation(Quaternion testQuaternionOfPart, IConnectivity toConn)
		{
			return IsConnectable(toConn) && !Math.IsApproximate(Vector3.Dot(testQuaternionOfPart * LocalDirectionVector, toConn.DirectionVector), 0);
		}

		public override bool IsConnectableWithTransform(IConnectivity toConn)
		{
			if (!IsConnectable(toConn))
			{
				return false;
			}
			if (Math.IsApproximate(Vector3.Dot(DirectionVector, toConn.DirectionVector), 0f, 0.9999f))
			{
				return false;
			}
			// Signed projection of the offset to the target onto this rail's direction. A target
			// behind the rail's position gives a negative value and always passes; a target ahead
			// must be within one fine-grid XZ unit.
			return Vector3.Dot(toConn.Position - Position, DirectionVector) <= GridType.Fine.UnitValueXZ();
		}

		public override bool IsConnectableWithTransform(Matrix4x4 testTransformOfPart, IConnectivity toConn)
		{
			if (!IsConnectable(toConn))
			{
				return false;
			}
			if (Math.IsApproximate(Vector3.Dot(testTransformOfPart.MultiplyVector(LocalDirectionVector), toConn.DirectionVector), 0f, 0.9999f))
			{
				return false;
			}
			// Same checks, with direction and position taken through the test transform instead of
			// the current world values.
			return Vector3.Dot(toConn.Position - testTransformOfPart.MultiplyPoint3x4(LocalPosition), testTransformOfPart.MultiplyVector(LocalDirectionVector)) <= GridType.Fine.UnitValueXZ();
		}

		public override ConnectivityTestResult GetTransformMatrixForConnection(Camera camera, float screenDepthDiff, Matrix4x4 parentInitialTransform, Matrix4x4 parentCombinedTransform, IConnectivity toConn)
		{
			var result = new ConnectivityTestResult
			{
				ConnectedFrom = this,
				ConnectedTo = toConn,
				IsSuccess = true
			};
			var initProductOrientation = parentInitialTransform.GetQuaternionFromTransformMatrix();
			// Rail's GetRotationForConnection returns only the added rotation, so it is multiplied
			// onto the initial orientation here.
			var productOrientation = GetRotationForConnection(initProductOrientation, toConn) * initProductOrientation;
			var productPosition = toConn.Position - (productOrientation * LocalPosition);
			result.NewTransform = Matrix4x4.TRS(productPosition, productOrientation, Vector3.one);
			// The candidate is validated as an absolute transform. On failure, IsSuccess is false
			// and NewTransform stays absolute; on success, it becomes relative through the inverse
			// of parentInitialTransform.
			if (!IsConnectableWithTransform(result.NewTransform, toConn))
			{
				result.IsSuccess = false;
			}
			else
			{
				result.NewTransform = result.NewTransform * parentInitialTransform.inverse;
			}
			return result;
		}

		public override Quaternion GetRotationForConnection(Quaternion initialPartQuaternion, IConnectivity conn)
		{
			// Only the delta that turns the current direction onto the target's direction; callers
			// apply it to the initial orientation.
			return Quaternion.FromToRotation(initialPartQuaternion * LocalDirectionVector, conn.DirectionVector);
		}
	}
}
