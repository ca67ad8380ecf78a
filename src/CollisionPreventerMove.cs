using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Studio.Presentation.World;

/// <summary>
/// Keeps dragged bricks out of collision: it tracks the last safe position and, on a collision,
/// steps back toward it and records a limit that later drags cannot pass in that direction.
/// </summary>
public class CollisionPreventerMove : MonoBehaviour {

	public delegate void RecoverDelegate(Vector3 position);

	private List<DrawableElement> deList = new List<DrawableElement>();

	private bool isColliding;
	private bool isRecovering;

	private Vector3 direction = new Vector3();
	private Vector3 positionSafe; // the Safe position
	private Vector3 positionPrev; // the previous position (prev - current - new)
	private Vector3 positionCurrent; // the current position (prev - current - new)
	private Vector3 positionLimitPlus = new Vector3(); // collision position in + direction
	private Vector3 positionLimitMinus = new Vector3(); // collision position in - direction

	public event RecoverDelegate onRecover;


	void Start () 
	{	

	}

	public void dragStart( Vector3 position )
	{
		isRecovering = false;
		isColliding = false;
		// NaN in x means "not set yet" for the direction and for both limits.
		direction.x = float.NaN;
		positionLimitPlus.x = float.NaN;
		positionLimitMinus.x = float.NaN;

		// Collision colouring stays off during the drag and is switched back on in dragEnd.
		DrawableElement.IsCollisionColorChange = false;

		foreach(LDrawPart lPart in SelectionManager.Instance.SelectingList) {
			// Throws if a selected part has no drawable element; the rotation version checks with
			// TryGetValue instead.
			DrawableElement de = GameWorld.Current.LDrawPartToDrawableElementDic[lPart];
			de.OnTriggerCollision += onTriggerCollision;
			if(de.State == DrawableElementState.Collision) isColliding = true;
			deList.Add( de );
		} 
		positionCurrent = position;

		// If the drag starts while already colliding, the safe position keeps its earlier value.
		if(!isColliding) positionSafe = position;

	}

	public bool dragProcess(Vector3 position)
	{
		if(isRecovering) return false;
		// While an overlap that existed at the start remains, the position is tracked without
		// limits; once it clears, the last position becomes safe.
		if(isColliding) {
			isColliding = false;
			foreach(DrawableElement de in deList) {
				if(de.State == DrawableElementState.Collision) {
					isColliding = true;
					break;
				}
			}
			if(isColliding) {
				positionPrev = positionCurrent;
				positionCurrent = position;
				return true;
			}
			else {
				positionSafe = positionCurrent;
			}
		}


		Vector3 positionMoveVector = position - positionSafe;

		if(positionMoveVector.Equals(Vector3.zero)) {
			positionPrev = positionCurrent;
			positionCurrent = position;
			return true;
		}
		// dir 벡터가 초기화 되지 않은 경우, 현재 이동벡터를 통해 초기화 
		if(float.IsNaN(direction.x)) {
			// The first nonzero move fixes which side is "plus" for the limits for the rest of the
			// drag.
			direction = positionMoveVector;
		}

		float prod = Vector3.Dot(positionMoveVector, direction);

		Vector3 positionLimit = positionLimitPlus;
		Vector3 _direction = direction;

		// 진행 방향 구하기 ( 이전, 이후 위치 Normal 벡터로 이동중인지 확인
		if(prod < 0)
		{
			_direction = -direction;
			positionLimit = positionLimitMinus;
		}

		// 해당 축에 대해 이전에 한번이라도 Collision 한 적이 있다면, 해당 collision좌표에 도달해서는 안되기 때문에 이동 방향에 제한을 가함
		if(!float.IsNaN(positionLimit.x) && Vector3.Dot(positionLimit - position, _direction) < 0) 
		{
			if(onRecover != null) { onRecover( positionLimit ); positionPrev = positionCurrent; positionCurrent = positionLimit; }
			else { Debug.LogError( "No Registered Recover Function in the Slider Transition" ); }
			return false;
		}

		positionPrev = positionCurrent;
		positionCurrent = position;

		// 핸들러를 옮기고 얼마 후 까지 컬리전이 발생하지 않으면 안전한 위치로 지정
		StartCoroutine( "ConfirmSafe", positionPrev );

		return true;
	}

	public void dragEnd() {
		foreach(DrawableElement de in deList) {
			de.OnTriggerCollision -= onTriggerCollision;
		}
		DrawableElement.IsCollisionColorChange = true;
		StopCoroutine( "Recover" );
		StopCoroutine( "ConfirmSafe" );
		deList.Clear();
	}

	void onTriggerCollision( DrawableElementState state ) {
		if(isColliding || isRecovering) return;
		
		if(state != DrawableElementState.Collision) return;

		StartCoroutine( "Recover" );
	}


	IEnumerator ConfirmSafe(Vector3 position) {
		yield return null; // 한 프레임이상 기다려줌(구조상 다음 프레임에 드래그가 다시들어오므로 ? 
		yield return null;
		
		if(!isRecovering) positionSafe = position;
	}

	
	IEnumerator Recover() {

		// Set first so further trigger events do not start a second Recover.
		isRecovering = true; // 충돌 2번 발생 방지
		
		float numFrame = 4;
		float moveUnit = 0.1f;
		float adjustOffset = 1.3f; // 충돌상태한방으로 종료를 방지만, 보정값을 줌으로써 흔들림이 발생.
		Vector3 positionCollision = positionCurrent;

		float localMoveUnit = moveUnit;

		do {
			
			Vector3 moveVector = positionSafe - positionCollision;
			
			float distanceLeft = moveVector.magnitude;
			// 한계에 너무 근접했을 때, 0.1씩 증가가 아닌 한계 1개프레임 앞에 도달할 수 있게 미리 위치를 조정한다
			localMoveUnit = moveUnit;

			// Long distances are covered in 4 larger steps; for 2.0 units each step is 0.5,
			// otherwise steps are 0.1.
			if(distanceLeft > moveUnit * numFrame) localMoveUnit = distanceLeft / numFrame;
			
			Vector3 moveVectorNormal = moveVector.normalized * localMoveUnit;
			Vector3 targetPosition = positionCollision;
			positionCurrent = positionCollision;
			positionPrev = positionCollision;

			// Walks toward the safe point, waiting two frames per step for collision states to
			// update, and stops at the first free spot.
			while(distanceLeft > 0)
			{
				targetPosition += moveVectorNormal;
				distanceLeft -= localMoveUnit;

				if(onRecover != null) { onRecover( targetPosition ); positionPrev = positionCurrent; positionCurrent = targetPosition; }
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
					positionSafe = targetPosition;
					break;
				}
				positionCollision = targetPosition;
			}
			// 한계에 너무 근접했을 때, 0.1씩 증가가 아닌 한계 1개프레임 앞에 도달할 수 있게 미리 위치를 조정하면서 충돌지점까지의 도달 거리가 
			// 0.1보다 작을 경우( 1프레임내로 제한을 넘어버렸을 경우 ) 안전한 범위로 잡아준다. (positionCollision 에 다다르기까지는 충돌이 없었으나, 바로 다음 0.1 유닛 전진으로부터 충돌이 일어남

			if(localMoveUnit > moveUnit  && Vector3.Distance(positionCollision, positionSafe) < moveUnit) 
			{
				positionSafe += moveVectorNormal;
			}
		} while(localMoveUnit > moveUnit);
		// 컬리전이 발생한 위치에서 반대방향으로 첫 회 보정값, 그 다음 반복문에서 이동값정보를 이용해 보정함

		Vector3 moveVectorNormalCollisionSafe = positionCollision - positionSafe;

		// Backs off 1.3 units from the collision side so the result does not sit exactly on the
		// contact.
		positionSafe -= moveVectorNormalCollisionSafe.normalized * adjustOffset;
		
		// The sign against the first drag direction decides which limit is recorded.
		if(Vector3.Dot(moveVectorNormalCollisionSafe, direction) > 0) {
			positionLimitPlus = positionSafe;
		}
		else {
			positionLimitMinus = positionSafe;
		}

		if(onRecover != null) { onRecover( positionSafe ); positionPrev = positionCurrent; positionCurrent = positionSafe; }
		else { Debug.LogError( "No Registered Recover Function in the Slider Transition" ); }
		isRecovering = false;

		yield break;
	}

	void OnDestroy() {
		DrawableElement.IsCollisionColorChange = true;
		dragEnd();
	}
}
