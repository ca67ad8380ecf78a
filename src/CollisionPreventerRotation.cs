/*
 * Keeps a rotation drag of the selected bricks out of collisions. dragStart subscribes to each
 * selected element's collision event and records the start angle as safe unless something already
 * collides. dragProcess accepts or clamps each new angle against limits learned from earlier
 * collisions. A collision starts Recover, which steps the angle back toward the last safe angle
 * through onRecover until contact clears, backs off by an extra offset and stores the result as
 * that direction's limit. dragEnd unsubscribes and restores the collision colour flag.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Studio.Presentation.World;

public class CollisionPreventerRotation : MonoBehaviour {
	/// <summary>
	/// Receives the angle to apply and its difference from the latest dragged angle.
	/// </summary>
	public delegate void RecoverDelegate( float angle, float recoverOffsetToAdd );
	private float angleCurrent;
	/// <summary>
	/// NaN means no limit has been learned yet in that direction. dragStart resets both limits.
	/// </summary>
	private float angleLimitMinus;

	private float angleLimitPlus;
	private float anglePrev;

	private float angleSafe;
	private float draggingDegree;
	private bool isColliding;
	private bool isRecovering;
	private Collider lastCollider;

	private Vector3 rotationOrigin;

	private List<DrawableElement> deList = new List<DrawableElement>();

	public event RecoverDelegate onRecover;

	private void Start() {}

	public void dragStart( float angle, Vector3 origin ) {
		isRecovering = false;
		isColliding = false;
		angleLimitPlus = float.NaN;
		angleLimitMinus = float.NaN;
		rotationOrigin = origin;
		lastCollider = null;

		DrawableElement.IsCollisionColorChange = false;

		foreach( LDrawPart lPart in SelectionManager.Instance.SelectingList ) {
			DrawableElement de;
			// Selected parts without a drawable element are skipped.
			if ( GameWorld.Current.LDrawPartToDrawableElementDic.TryGetValue( lPart, out de ) )
			{
				de.OnCollision += onTriggerCollision;
				if ( de.State == DrawableElementState.Collision ) isColliding = true;
				deList.Add( de );
			}
		}

		draggingDegree = angle;
		angleCurrent = angle;
		if(!isColliding) angleSafe = angle;
	}

	/// <summary>
	/// Returns the shortest signed difference in degrees, within [-180,180]. Example: dst 170, src
	/// -170 gives 340, wrapped to -20.
	/// </summary>
	private float GetDifference( float dst, float src ) {
		float diff = dst - src;
		if ( diff >= 0f ) {
			if(diff > 180) return diff - 360;
			return diff;
		} else {
			if(diff < -180) return diff + 360;
			return diff;
		}
	}

	/// <summary>
	/// Zero counts as the positive direction.
	/// </summary>
	private int GetDirection( float dst, float src ) {
		if ( GetDifference( dst, src ) >= 0f ) {
			return 1;
		} else {
			return -1;
		}
	}

	/// <summary>
	/// Wraps into (-180,180]. Example: 190 becomes -170, and -180 becomes 180.
	/// </summary>
	private float GetValidAngle( float angle ) {
		while ( angle > 180 ) {
			angle -= 360;
		}
		while ( angle <= -180 ) {
			angle += 360;
		}
		return angle;
	}

	public bool dragProcess( float angleNew ) {

		// This is stored before the recovery check, so offsets sent during recovery use the latest
		// pointer angle.
		draggingDegree = angleNew;
		if(isRecovering) return false;
		// While a collision carried over from earlier persists, angles pass unchecked. Once every
		// element is clear, the last accepted angle becomes safe.
		if(isColliding) {
			isColliding = false;
			foreach(DrawableElement de in deList) {
				if(de.State == DrawableElementState.Collision) {
					isColliding = true;
					break;
				}
			}
			if(isColliding) {
				anglePrev = angleCurrent;
				angleCurrent = angleNew;
				return true;
			} else {
				angleSafe = angleCurrent;
			}
		}

		if(angleNew == angleSafe) {
			anglePrev = angleCurrent;
			angleCurrent = angleNew;
			return true;
		}


		float dir = GetDifference(angleNew, angleSafe);

		float limit = angleLimitPlus;
		if(dir < 0) {
			limit = angleLimitMinus;

		}
		
		if (!float.IsNaN(limit))
		{
			float limitDir = GetDifference(limit, angleSafe);
			// Blocks only when the limit lies on the same side as the move and the move goes past
			// it. Example: safe 10, limit 40, new 50 gives dir 40 and limitDir 30, so the angle
			// snaps to 40 and the method returns false.
			if(limitDir * dir >= 0 && Mathf.Abs(dir) > Mathf.Abs(limitDir))
			{
				if(onRecover != null) { onRecover( limit, limit - draggingDegree ); anglePrev = angleCurrent; angleCurrent = limit; }
				else { Debug.LogError( "No Registered Recover Function in the Rotation" ); }
				return false;
			}

		}

		// 회전을 했을때, 충돌이 발생한경우 이전앵글로 복귀하지 않기 때문에. 컬리전 발생일 경우 이전값 유지로 바꿔줌
		anglePrev = angleCurrent;

		angleCurrent = angleNew;
		// Two frames later, the previous angle is promoted to safe unless recovery has started by
		// then.
		StartCoroutine("ConfirmSafe", this.anglePrev);

		return true;
	}

	public void dragEnd() {
		foreach(DrawableElement de in deList) {
			de.OnCollision -= onTriggerCollision;
		}
		DrawableElement.IsCollisionColorChange = true;
		StopCoroutine("Recover");
		StopCoroutine("ConfirmSafe");
		deList.Clear();
	}

	/// <summary>
	/// The collider is kept for the back-off distance even when recovery is not started.
	/// </summary>
	private void onTriggerCollision(Collider other) {
		lastCollider = other;
		if(isColliding || isRecovering) return;
		StartCoroutine("Recover");
	}


	private IEnumerator ConfirmSafe( float angle ) {
		yield return null; // 한 프레임이상 기다려줌(구조상 다음 프레임에 드래그가 다시들어오므로 ? 
		yield return null;

		if(!isRecovering) angleSafe = angle;
	}


	/// <summary>
	/// Steps are 0.1 degrees, or distance/4 when the gap exceeds 0.4, so a 2-degree gap uses 0.5
	/// steps. Each step waits two frames before checking collisions. The outer loop repeats with
	/// finer steps only while the step exceeded 0.1.
	/// </summary>
	private IEnumerator Recover() {
		isRecovering = true; // 충돌 2번 발생 방지

		float numFrame = 4;
		float moveUnit = 0.1f;
		float adjustOffset = 0.564f; // 충돌상태한방으로 종료를 방지하는데 이용, radius 15 width 1.25기준으로 
		float angleCollision = angleCurrent;

		float localMoveUnit = moveUnit;
		do {

			float moveValue = angleSafe - angleCollision;

			float distanceLeft = Mathf.Abs(moveValue);
			// Measures the gap the short way round across ±180.
			if(distanceLeft > 180) {
				distanceLeft = 360 - distanceLeft;
			}
			float dir = GetDirection(angleSafe, angleCollision);
			// 한계에 너무 근접했을 때, 0.1씩 증가가 아닌 한계 1개프레임 앞에 도달할 수 있게 미리 위치를 조정한다
			localMoveUnit = moveUnit;
			if(distanceLeft > moveUnit * numFrame) localMoveUnit = distanceLeft / numFrame;

			float moveValueNormal = localMoveUnit * dir;
			float angleTarget = angleCollision;
			angleCurrent = angleCollision;
			anglePrev = angleCollision;

			while(distanceLeft > 0) {
				angleTarget += moveValueNormal;
				distanceLeft -= localMoveUnit;
				angleTarget = GetValidAngle(angleTarget);

				if(onRecover != null) { onRecover( angleTarget, angleTarget - draggingDegree); anglePrev = angleCurrent; angleCurrent = angleTarget; }
				else { Debug.LogError( "No Registered Recover Function in the Slider Transition" ); }
				
				yield return null;
				yield return null;
				bool isCollisionNow = false;
				foreach(DrawableElement de in deList) {
					if(de.State == DrawableElementState.Collision) {
						isCollisionNow = true;
						break;
					}
				}
				if(!isCollisionNow) {
					angleSafe = angleTarget;
					break;
				}
				angleCollision = angleTarget;
			} // 한계에 너무 근접했을 때, 0.1씩 증가가 아닌 한계 1개프레임 앞에 도달할 수 있게 미리 위치를 조정하면서 충돌지점까지의 도달 거리가 0.1보다 작을 경우( 1프레임내로 제한을 넘어버렸을 경우 ) 안전한 범위로 잡아준다. (positionCollision 에 다다르기까지는 충돌이 없었으나, 바로 다음 0.1 유닛 전진으로부터 충돌이 일어남

			// A coarse pass that ends within 0.1 of the collision angle moves the safe angle one
			// more step.
			if(localMoveUnit > moveUnit && Mathf.Abs(angleCollision - angleSafe) < moveUnit) {
				angleSafe += moveValueNormal;
				angleSafe = GetValidAngle(angleSafe);
			}
		} while(localMoveUnit > moveUnit);
		// 컬리전이 발생한 위치에서 반대방향으로 첫 회 보정값, 그 다음 반복문에서 이동값정보를 이용해 보정함

		float moveVectorNormalCollisionSafe = GetDirection(angleCollision, angleSafe);

		//computationg the offsets
		float radius = 15;

		var limit = radius;
		if(lastCollider != null) {
			var center = lastCollider.bounds.center;
			RaycastHit hit;
			if(Physics.Raycast(rotationOrigin, center- rotationOrigin, out hit))
			{
				limit = Vector3.Distance(rotationOrigin, hit.point);
				if(limit < radius)
				{
					limit = radius;
				}
			}
		}
		
		// The back-off angle is atan(0.564/limit). limit is the distance from the rotation origin
		// to the last collider's surface, at least 15. Example: limit 15 gives about 2.15 degrees.
		float angleOffset = Mathf.Atan2(adjustOffset, limit);
		
		float angleOffsetDegree = Mathf.Rad2Deg * angleOffset;

		// Moves the safe angle away from the collision side, then records it as the limit for that
		// direction.
		angleSafe -= moveVectorNormalCollisionSafe * angleOffsetDegree;
		angleSafe = GetValidAngle(angleSafe);

		if(moveVectorNormalCollisionSafe > 0) {
			angleLimitPlus = angleSafe;
		} else {
			angleLimitMinus = angleSafe;
		}

		if(onRecover != null) { onRecover( angleSafe, angleSafe - draggingDegree); anglePrev = angleCurrent; angleCurrent = angleSafe; }
		else { Debug.LogError( "No Registered Recover Function in the Rotation" ); }
		// Cleared only after the final angle is sent, so collisions during recovery cannot start a
		// second pass.
		isRecovering = false;

		yield break;
	}

	private void OnDestroy() {
		DrawableElement.IsCollisionColorChange = true;
		dragEnd();
	}
}
