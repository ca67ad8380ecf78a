/*
 * Lets a palette tile for a bucket item be clicked or dragged into a 3D viewport to insert a
 * brick. A click (OnClick to StartMove) or a drag gesture (OnDragStart to StartDragging) clones
 * the tile onto the overlay panel, hands the clone the current touch and records it as the single
 * static draggingDragDropBrick; StartMove also hooks the clone to global UICamera mouse events.
 * While the clone moves over a viewport, OnDragDropMove hides its 2D texture and has
 * instantiatePartGO build an LDrawPart, add it to the model and select it; moving off the viewport
 * removes that part again. A press or drag end places the brick unless collision checking marks it
 * Red, and cancel keys remove the part and destroy the clone.
 */
using Serilog;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UI_Script;
using UI_Script.Viewport;
using UnityEngine;
using UnityEngine.Serialization;
using Zenject;
using UnityEngine.EventSystems;
using Services.LDraw;
using Script.Services;
using Studio.Connectivity;
using Studio.Presentation.World;
using PriviNex.Studio.Common;
using NetConnectivity = Studio.Connectivity;
using Unity.Mathematics;

public class DragDropBrick : MonoBehaviour
{
	/// <summary>
	/// Static: holds the clone that is currently dragging. StartMove and StartDragging set it,
	/// StopDragging clears it, CancelDrag acts on it, and OnDragStart refuses to start a second
	/// drag while it points elsewhere.
	/// </summary>
	public static DragDropBrick draggingDragDropBrick;
	public BucketItem BucketItem { get; set; }

	/// <summary>
	/// Ensures RepeatRotationMatrix is overwritten from the editing transform only for the first
	/// part this instance creates; later parts reuse whatever RepeatRotationMatrix then holds.
	/// </summary>
	bool _isAppliedDefaultRotation = false;
	public bool AllowClickToStartDrag = true;
	private ILDrawCopier _ldrawCopier = new LDrawCopier();
	/// <summary>
	/// part is the LDrawPart created for the current pass over the viewport, and partGO is the
	/// scene object the game world maps it to; both are reset when the pointer leaves the viewport
	/// or dragging stops.
	/// </summary>
	LDrawPart part;
	GameObject partGO;
	public Matrix4x4 RepeatRotationMatrix = Matrix4x4.identity;
	/// <summary>
	/// Gates part creation in OnDragDropMove: OnMousePress clears it on a press and sets it on
	/// release, and handleCancel clears it.
	/// </summary>
	public bool isReadytoPlaceBrick = true;

	[NonSerialized] protected Transform mParent;
	[NonSerialized] protected Collider mCollider;
	[NonSerialized] protected Collider2D mCollider2D;
	[NonSerialized] protected UIRoot mRoot;
	[NonSerialized] protected bool mPressed;
	[NonSerialized] protected bool mDragging;
	[NonSerialized] protected UICamera.MouseOrTouch mTouch;

	/// <summary>
	/// Called when the drag event starts.
	/// </summary>

	protected virtual void OnDragDropStart ()
	{
		// Subscribed here and removed in OnDestroy, so the clone receives cancel and undo keys
		// only while it exists.
		KeyboardShortCutManager.onKey += OnKey;
		// With the clone's collider off, UICamera raycasts pass through it, so lastHit in
		// OnDragDropMove can report the viewport underneath.
		if (mCollider != null)
			mCollider.enabled = false;
		else if (mCollider2D != null)
			mCollider2D.enabled = false;
			
		// The original parent is used to find the UIRoot whose pixelSizeAdjustment scales every
		// move delta; if a drag-drop root exists, the clone is moved under it.
		mParent = transform.parent;
		mRoot = NGUITools.FindInParents<UIRoot>(mParent);

		if (UIDragDropRoot.root != null)
			transform.parent = NGUITools.FindInParents<UIDragDropRoot>(mParent).transform;

		Vector3 pos = transform.localPosition;
		// Depth is flattened to z = 0 in local space.
		pos.z = 0f;
		transform.localPosition = pos;

		// Disable the tween movement
		TweenPosition tp = GetComponent<TweenPosition>();
		if (tp != null) tp.enabled = false;

		// Disable the spring movement
		SpringPosition sp = GetComponent<SpringPosition>();
		if (sp != null) sp.enabled = false;

		// NGUI is told the parent changed so panels rebuild after the reparenting above.
		NGUITools.MarkParentAsChanged(gameObject);
	}

	/// <summary>
	/// Solves pn·(lineFrom + s·u − pOrigin) = 0 as s = −(pn·w)/(pn·u). Example: plane through the
	/// origin with normal (0,−1,0), line from (0,10,0) along (0,−1,0): D = 1, N = 10, s = 10,
	/// result (0,0,0). When |D| &lt; 0.0001 or s &lt; 0, the direction vector itself is returned
	/// instead of a point.
	/// </summary>
	Vector3 lineToPlaneIntersection(Vector3 pOrigin, Vector3 pn, Vector3 lineFrom, Vector3 lineDirectionVector)
	{
		Vector3 u = lineDirectionVector;
		Vector3 w = lineFrom - pOrigin;

		float D = Vector3.Dot(pn, u);
		float N = -Vector3.Dot(pn, w);

		if (Mathf.Abs(D) < 0.0001f)
		{
			//lineByVector is (almost) parallel to the plane
			return lineDirectionVector;
		}

		//compute the intersection parameter
		float sI = N / D;

		if (sI < 0)
		{
			//no intersection
			return lineDirectionVector;
		}

		//compute the intersection point and return it
		return lineFrom + (sI * u); // u is the vector

	}

	/// <summary>
	/// Perspective cameras: the mouse ray is intersected with the horizontal plane through the
	/// origin. Orthographic cameras: the ray origin is returned; when the ray's y direction is
	/// within 0.1 of zero, y is copied, with sign, into x or z according to which axis the ray
	/// faces, otherwise y is set to 0.
	/// </summary>
	Vector3 getTargetPosition(Camera camera)
	{
		Ray ray = camera.ScreenPointToRay(Input.mousePosition);

		if (camera.orthographic)
		{
			Ray mouseRay = camera.ScreenPointToRay(Input.mousePosition);
			Vector3 cameraPos = mouseRay.origin * 1;

			if (Vertex.FastApproximately(ray.direction.y, 0, 0.1f))
			{
				if (Vertex.FastApproximately(ray.direction.x, 1, 0.1f))
				{
					cameraPos.x = cameraPos.y;
				}
				else if (Vertex.FastApproximately(ray.direction.x, -1, 0.1f))
				{
					cameraPos.x = -cameraPos.y;
				}
				else if (Vertex.FastApproximately(ray.direction.z, 1, 0.1f))
				{
					cameraPos.z = cameraPos.y;
				}
				else if (Vertex.FastApproximately(ray.direction.z, -1, 0.1f))
				{
					cameraPos.z = -cameraPos.y;
				}
			}
			else
			{
				cameraPos.y = 0;
			}

			return cameraPos;
		}

		Vector3 planePivot = Vector3.zero;
		Vector3 rayDir = ray.direction;
		Vector3 camPos = camera.transform.position;
		Vector3 planeNormal = Vector3.down;

		return lineToPlaneIntersection(planePivot, planeNormal, camPos, rayDir);
	}

	/// <summary>
	/// Called when the drag event happens.
	/// </summary>

	protected virtual void OnDragDropMove (Vector2 delta)
	{
		// The clone follows the pointer in UI space; callers pass deltas already scaled by
		// pixelSizeAdjustment.
		transform.localPosition += (Vector3)delta;
		UITexture col = GetComponent<UITexture>();
		// Over the viewport the 2D tile is hidden and the 3D part stands in for it; anywhere else
		// the tile shows again and any part made on this pass is removed from the model.
		if (UICamera.lastHit.collider != null
			&& UICamera.lastHit.collider.gameObject.name == "Viewport")
		{
			col.enabled = false;

			// instantiatePartGO can leave partGO null when the game world has no element for the
			// part yet; the return below then makes the next move retry the lookup.
			if (partGO == null && isReadytoPlaceBrick == true)
				instantiatePartGO();

			if (partGO == null)
				return;

			SelectionManager.Instance.DraggingBrick = part;
			SelectionManager.Instance.IsOnDraggingBrick = true;

			SelectionManager.Instance.PointingPosInWorld = part.Position;

			// If a viewport is hovered but not the current one, the first viewport reporting hover
			// becomes current, so inDragAction reaches the viewport under the pointer.
			if (ViewportsManager.Instance.IsHoverViewport && !ViewportsManager.Instance.CurrentViewport.ViewportBrickControl.IsHover)
			{
				for (int i = 0; i < ViewportsManager.Instance.ViewportList.Count; i++)
                {
					if (ViewportsManager.Instance.ViewportList[i].ViewportBrickControl.IsHover)
                    {
						ViewportsManager.Instance.CurrentViewport = ViewportsManager.Instance.ViewportList[i];
						break;
					}
				}
			}
			ViewportsManager.Instance.CurrentViewport.SendMessage("inDragAction", SendMessageOptions.DontRequireReceiver);
		}
		else
		{
			col.enabled = true;
			// Clearing both references means re-entering the viewport creates a fresh part instead
			// of reusing the removed one.
			if (partGO != null)
            {
                if (part != null)
                    BelleMexWrapper.Instance.removeBrick(part);
				part = null;
            }
            partGO = null;
			SelectionManager.Instance.clearSelection();
		}

	}

	/// <summary>
	/// Called when the drag event finishes.
	/// </summary>

	protected virtual void OnDragDropEnd()
	{
		Debug.Log("OnDragDropEnd()");
	}

	/// <summary>
	/// Cancel the active drag and drop operation.
	/// </summary>

	public static void CancelDrag()
	{
		Debug.Log("CancelDrag()");
		// Static entry point; it cancels the active clone, not the tile it was copied from.
		if (draggingDragDropBrick != null)
			draggingDragDropBrick.handleCancel();
	}

	protected virtual void Awake ()
	{
		// We need a collider in order for OnHover and OnPress to work
		mCollider = gameObject.GetComponent<Collider>();
		mCollider2D = gameObject.GetComponent<Collider2D>();


	}

	protected virtual void OnEnable ()
	{
	}

	protected virtual void OnDisable ()
	{
		// Disabling mid-drag ends the drag as a cancel, which destroys the clone.
		if (mDragging) StopDragging(UICamera.hoveredObject, true);
	}

	private void OnKey(KeyCode keycode)
	{
		// Backspace, Delete and Escape always cancel the pending brick; Z cancels only with
		// Command or Ctrl held, so undo abandons the insertion.
		switch (keycode)
		{
			case KeyCode.Backspace: // Same as delete, MAC
			case KeyCode.Delete: // Window, Linux
			case KeyCode.Escape: // Cancel All, escape the mode
				KeyboardShortCutManager.IsKeyHandled = true;
				handleCancel();
				break;
			case KeyCode.Z:
				if (KeyboardShortCutManager.IsCommand || KeyboardShortCutManager.IsCtrl)
				{
					handleCancel();
					KeyboardShortCutManager.IsKeyHandled = true;
				}
				break;

		}
	}

	/// <summary>
	/// Removes the inserted part from the model, ends the drag as a cancel, returns to Select mode
	/// and destroys this clone. The part is read through partGO first, because StopDragging clears
	/// partGO.
	/// </summary>
	public void handleCancel()
	{
		if (partGO != null)
        {
			BelleMexWrapper.Instance.removeBrick(partGO.GetComponent<DrawableElement>().LDrawPart);
		}
		StopDragging(gameObject);
		Preferences.Instance.BelleMexConfig.ToolMode = ToolModeT.Select;
		Destroy(gameObject);

		isReadytoPlaceBrick = false;
	}


	protected virtual void Start ()
	{
	}

    private void OnDestroy()
	{
		// Unhooks the UICamera handlers StartMove added to the clone and the key handler from
		// OnDragDropStart; removing a delegate that was never added has no effect.
		UICamera.onMouseMove -= OnMouseMove;
		UICamera.onClick -= OnMouseClick;
		UICamera.onPress -= OnMousePress;
		KeyboardShortCutManager.onKey -= OnKey;
	}
	/// <summary>
	/// Record the press event.
	/// </summary>
	protected virtual void OnPress (bool isPressed)
	{
		// Touch ids −2 and −3 (right and middle mouse in NGUI) are ignored; only the first press
		// records mTouch, and only a release from that same touch clears it.
		if (UICamera.currentTouchID == -2 || UICamera.currentTouchID == -3)
			return;

		if (isPressed)
		{
			if (!mPressed)
			{
				mTouch = UICamera.currentTouch;
				mPressed = true; 
			}
		}
		else if (mPressed && mTouch == UICamera.currentTouch)
		{
			mPressed = false;
			mTouch = null;
		}
	}

	public void OnMouseClick(GameObject obj)
	{
		OnMouseClick(obj, false);
	}

	public void OnMouseClick(GameObject obj, bool ignoreCollisionCheck)
	{
		// Only left-button clicks (touch id −1) count; on a group representative a click toggles
		// its expansion.
		if (UICamera.currentTouchID != -1)
			return;

        if (this.BucketItem.IsGroupRepresentative)
        {
            this.BucketItem.IsExpanding = !this.BucketItem.IsExpanding;
        }

	}


	/// <summary>
	/// Hooked to UICamera.onPress on a StartMove clone. A left press places the carried brick
	/// unless Shift is held, then blocks part creation until the release sets isReadytoPlaceBrick
	/// again.
	/// </summary>
	public void OnMousePress(GameObject obj, bool isPressed)
	{
		if (UICamera.currentTouchID != -1)
			return;

		if (isPressed && AllowClickToStartDrag)
		{
			if (!KeyboardShortCutManager.IsShift)
			{
				HandlePlaceBrick(obj, false);
			}
			isReadytoPlaceBrick = false;
		}
		else
		{
			isReadytoPlaceBrick = true;
		}
	}

	public void HandlePlaceBrick(GameObject obj, bool ignoreCollisionCheck )
	{
		// Acts only on the active clone. Over a viewport a part must exist, and with collision
		// checking on and not ignored, a part whose element is Red blocks placement. Otherwise
		// StopDragging with isCancel false keeps the part in the model; in repeat-insert mode the
		// clone stays dragging and the next move creates another part.
		if (draggingDragDropBrick == this)
		{
			if (obj != null && obj.tag.Equals("Viewport"))
			{
				if (partGO == null)
				{
					return;
				}

				var obj3d = partGO.GetComponent<DrawableElement>().LDrawPart;
				if (ignoreCollisionCheck == false && Preferences.Instance.BelleMexConfig.UseCollisionCheck
					&& GameWorld.Current.LDrawPartToDrawableElementDic.ContainsKey(obj3d)
					&& GameWorld.Current.LDrawPartToDrawableElementDic[obj3d].State == DrawableElementState.Red)
					return;
			}
			
			StopDragging(gameObject, false); // If there is a drag and drop operation in progress, stop it

		}
	}

	private void OnClick()
	{


		if (UICamera.currentTouchID != -1)
			return;

		if (this.BucketItem == null)
			return;

		// release outstanding dnds
		if (draggingDragDropBrick != null)
			draggingDragDropBrick.StopDragging(null, true); // If there is a drag and drop operation in progress, stop it

		// Group representatives only expand or collapse; they never spawn a brick.
		if (this.BucketItem.IsGroupRepresentative)
		{
			this.BucketItem.IsExpanding = !this.BucketItem.IsExpanding;
			return;
		}

		if (AllowClickToStartDrag)
			StartMove();
		BuildingPalettePanel.Current.collapse();

	}

	private void OnMouseMove(Vector2 delta)
	{
		// mRoot is set in OnDragDropStart, which runs before StartMove hooks this handler, so the
		// scaling below has a root to read.
		if (AllowClickToStartDrag)
			OnDragDropMove(delta * mRoot.pixelSizeAdjustment);

	}


	/// <summary>
	/// Start the dragging operation.
	/// </summary>

	protected virtual void OnDragStart()
	{
		// A drag gesture starts only for the touch that pressed this tile, only while no other
		// clone is active, and never for a group representative.
		if (this.BucketItem == null)
			return;

		if (!base.enabled || mTouch != UICamera.currentTouch)
			return;

		if (draggingDragDropBrick != null && draggingDragDropBrick != this) return;

		if (this.BucketItem.IsGroupRepresentative)
		{
			return;
		}

		StartDragging();

		BuildingPalettePanel.Current.collapse();
	}

	/// <summary>
	/// Builds the LDrawPart for this bucket item and adds it to the model, then finds its scene
	/// object, selects it and marks a brick drag as in progress. If part already exists, creation
	/// is skipped and only the lookup runs.
	/// </summary>
	public void instantiatePartGO()
	{
		if (partGO == null )
		{
			if (this.BucketItem == null)
				return;
			if (part == null)
			{
				part = new LDrawPart();

                // Create copy of submodel model and add to loaded file
                if (this.BucketItem.IsASubmodelItem)
                {
                    // Copy submodel and add to loaded file
                    LDrawModel newModel = ModelLibrary.Instance.GetModelForFileName(this.BucketItem.ModelFileName);
                    // The inserted part points at its own deep copy of the submodel, registered in
                    // the loaded file under a new name.
                    string newFileName = Script.Services.LoadedFileService.Instance.LoadedFile.NewSubModelName(newModel.ModelName);

                    LDrawModel model = newModel;

                    LDrawModel subModel = _ldrawCopier.CopyLDrawModel(model);
                    subModel.FileName = newFileName;

                    Script.Services.LoadedFileService.Instance.LoadedFile.AddSubModel(subModel);

					// prepare to copy submodels under the cloned submodel.
					var newMappedSubModelName = new Dictionary<string, string>();
					// Used as a FIFO queue for a breadth-first walk over nested parts whose models
					// are user submodels, modified flexible or assembly bricks, or generated
					// meshes or strings.
					var stack4RecursiveCopy = new Queue<LDrawPart>();

					foreach (var childPart in subModel.SubLDrawPartsList)
					{
						if (childPart.Model.IsUserLevelSubModel || childPart.Model.IsModifiedFlexibleOrAssemblyBrick || childPart.Model.IsModelForGeneratedMesh || childPart.Model.IsModelForGeneratedString)
                        {
							stack4RecursiveCopy.Enqueue(childPart);
						}
							
					}

					// Copy userlevelSubmodel first.            
					while (stack4RecursiveCopy.Count.Equals(0).Equals(false))
					{
						var child = stack4RecursiveCopy.Dequeue();

						// Maps an original part name to its copy's name, so children naming the
						// same submodel share one copy. Example: two children named the same: the
						// first creates the copy and records the mapping; the second finds it and
						// only has its PartName rewritten.
						if (!newMappedSubModelName.TryGetValue(child.PartName, out newFileName))
						{
							newFileName = Script.Services.LoadedFileService.Instance.LoadedFile.NewSubModelName(child.Model.ModelName);
							var subPart = _ldrawCopier.CopyLDrawModel(child.Model);
							subPart.FileName = newFileName;

							Script.Services.LoadedFileService.Instance.LoadedFile.AddSubModel(subPart);
							newMappedSubModelName.Add(child.PartName, newFileName);
							child.Model = subPart;

                            // find or create child of childs sub model.
                            foreach (var secondChildPart in subPart.SubLDrawPartsList)
                            {
                                if (secondChildPart.Model.IsUserLevelSubModel || secondChildPart.Model.IsModifiedFlexibleOrAssemblyBrick || secondChildPart.Model.IsModelForGeneratedMesh || secondChildPart.Model.IsModelForGeneratedString)
                                {
                                    stack4RecursiveCopy.Enqueue(secondChildPart);
                                }
                            }
                        }

						// recycle original submodel by using model=null.
						child.Model = null;
						// Every queued child ends pointing at its copy's file name, whether
						// freshly made or found in the map.
						child.PartName = newFileName;
					}

                    part.PartName = subModel.FileName;
                    part.Model = subModel;

					// 16 is the LDraw main-colour code.
					part.ColorCode = 16;
				}
				else
				{
					part.PartName = this.BucketItem.ModelFileName;
					part.Model = ModelLibrary.Instance.GetModelForFileName(part.PartName);
					part.ColorCode = this.BucketItem.ColorCode;
					// A bucket colour of 16 is replaced by the palette's current colour, so plain
					// parts get a concrete colour.
					if (part.ColorCode == 16)
					{
						part.ColorCode = BelleMex.Instance.BuildingPaletteColor.Value.LDrawColorCode;
                    }
				}
				

				if (!_isAppliedDefaultRotation)
				{
					_isAppliedDefaultRotation = true;
					// Inverse of the combined parent transform of the submodel being edited:
					// parent × inverse = identity, so the first part comes out unrotated in world
					// space.
					RepeatRotationMatrix = SubModelEditingManager.Instance.ParentCombinedTransformMatrix.inverse;
                }

				part.TransformMatrix = RepeatRotationMatrix;
				// Placed at the current viewport's last hit position.
				part.Position = ViewportsManager.Instance.CurrentViewport.GetComponent<Viewport_BrickControl>().LastHitPos;

				BelleMexWrapper.Instance.addBrick(part);


				if (Preferences.Instance.BelleMexConfig.ToolMode != ToolModeT.Select)
				{
					Preferences.Instance.BelleMexConfig.ToolMode = ToolModeT.Select;
				}

			}
			 
		// With no element yet, partGO stays null while part is kept, so a later call skips
		// creation and retries this lookup.
		if (!GameWorld.Current.LDrawPartToDrawableElementDic.ContainsKey(part)) return;

			partGO = GameWorld.Current.LDrawPartToDrawableElementDic[part].gameObject;

            FlexibleBrickManager.Instance.DeactivateFlexibleBrick();
			SelectionManager.Instance.clearSelection();
			SelectionManager.Instance.addToSelection(part);			
			SelectionManager.Instance.IsOnDraggingBrick = true;
			SelectionManager.Instance.PointingPosInWorld = part.Position;

			// The inserted brick is added to the recent list except in tutorial mode.
			if (!TutorialManager.IsOnTutorialMode)
			{
				MenuHandler.HandleAddSelectedBricksToRecent();
			}
		
		}
	}

    /// <summary>
    /// Click-to-place start: the clone is hooked to global UICamera mouse events, because no drag
    /// gesture will drive it, and it becomes the active clone. A brick already mid-drag is first
    /// escaped through the shortcut manager.
    /// </summary>
    public void StartMove()
	{
		if (!mDragging)
		{
			mPressed = false;

			if (SelectionManager.Instance.IsOnDraggingBrick)				
				KeyboardShortCutManager.current.HandleEscape();

			SelectionManager.Instance.clearSelection();
			// Create a copy of this object and move it to the front
			GameObject go = GameObject.Instantiate(gameObject);
			if (go.GetComponent<BrickTexture>() != null)
			{
				(go.GetComponent<BrickTexture>()).IsBlinking = false;
			}
			go.transform.SetParent(GameObject.Find("PanelForOverlay").transform);
			go.transform.position = transform.position;
			go.transform.localRotation = transform.localRotation;
			go.transform.localScale = transform.localScale;

			// border and background must exist on the clone; the other children are hidden only if
			// present.
			go.transform.Find("border").gameObject.SetActive(false);
			go.transform.Find("background").gameObject.SetActive(false);
			if (go.transform.Find("Desc") != null)
				go.transform.Find("Desc").gameObject.SetActive(false);
			if (go.transform.Find("indicator") != null)
				go.transform.Find("indicator").gameObject.SetActive(false);
			if (go.transform.Find("Label") != null)
				go.transform.Find("Label").gameObject.SetActive(false);
			if (go.transform.Find("pinIcon") != null)
				go.transform.Find("pinIcon").gameObject.SetActive(false);

			

			UITexture desc = go.GetComponent<UITexture>();
			UITexture desc2 = GetComponent<UITexture>();
			// The clone gets its own copy of the tile's texture; the cast and GetPixels need
			// mainTexture to be a readable Texture2D.
			Texture2D backup = new Texture2D(desc2.mainTexture.width, desc2.mainTexture.height);
			
			backup.SetPixels(((Texture2D)desc2.mainTexture).GetPixels());
			backup.Apply();
			desc.mainTexture = backup;
			// Depth 100 draws the clone above other widgets in its panel.
			desc.depth = 100;
			

			// If this tile owns the touch, the touch is redirected to the clone so later NGUI
			// events reach it.
			if (mTouch != null && mTouch.pressed == gameObject)
			{
				mTouch.current = go;
				mTouch.pressed = go;
				mTouch.dragged = go;
				mTouch.last = go;
			}

			// Finally, start the dragging
			DragDropBrick listdrag = go.GetComponent<DragDropBrick>();
			listdrag.BucketItem = this.BucketItem;
			listdrag.mTouch = mTouch;
			listdrag.mPressed = true;
			listdrag.mDragging = true;
			// Start and OnDragDropStart are called directly, so the clone is set up in this frame
			// before any event reaches it.
			listdrag.Start();
			listdrag.OnDragDropStart();
			
			UICamera.onMouseMove += listdrag.OnMouseMove;
			UICamera.onClick += listdrag.OnMouseClick;
			UICamera.onPress += listdrag.OnMousePress;

			if (UICamera.currentTouch == null) UICamera.currentTouch = mTouch;
			draggingDragDropBrick = listdrag;
			// The original gives up its touch to the clone.
			mTouch = null;

			// Releasing press and hover on the original resets its look in the palette.
			UICamera.Notify(gameObject, "OnPress", false);
			UICamera.Notify(gameObject, "OnHover", false);
		}


	}

    /// <summary>
    /// Drag-gesture start: same cloning as StartMove, but the clone is driven by NGUI's OnDrag and
    /// OnDragEnd through the transferred touch rather than global mouse events.
    /// </summary>
    public virtual void StartDragging()
	{
		if (!mDragging)
		{
			mPressed = false;

			// Create a copy of this object and move it to the front
			GameObject go = GameObject.Instantiate(gameObject);

			SelectionManager.Instance.clearSelection();

			go.transform.SetParent(GameObject.Find("PanelForOverlay").transform);
			go.transform.position = transform.position;
			go.transform.localRotation = transform.localRotation;
			go.transform.localScale = transform.localScale;
			go.transform.Find("border").gameObject.SetActive(false);
			go.transform.Find("background").gameObject.SetActive(false);
			if (go.transform.Find("Desc") != null)
				go.transform.Find("Desc").gameObject.SetActive(false);
			if (go.transform.Find("indicator") != null)
				go.transform.Find("indicator").gameObject.SetActive(false);
			if (go.transform.Find("Label") != null)
				go.transform.Find("Label").gameObject.SetActive(false);
			if (go.transform.Find("pinIcon") != null)
				go.transform.Find("pinIcon").gameObject.SetActive(false);


			if (go.GetComponent<BrickTexture>() != null)
			{
				(go.GetComponent<BrickTexture>()).IsBlinking = false;
			}
			UITexture desc = go.GetComponent<UITexture>();
			UITexture desc2 = GetComponent<UITexture>();
			Texture2D backup = new Texture2D(desc2.mainTexture.width, desc2.mainTexture.height);
			
			backup.SetPixels(((Texture2D)desc2.mainTexture).GetPixels());
			backup.Apply();
			desc.mainTexture = backup;
			desc.depth = 100;

			if (mTouch != null && mTouch.pressed == gameObject)
			{
				mTouch.current = go;
				mTouch.pressed = go;
				mTouch.dragged = go;
				mTouch.last = go;
			}

			DragDropBrick listdrag = go.GetComponent<DragDropBrick>();
			listdrag.BucketItem = this.BucketItem;
			listdrag.mTouch = mTouch;
			listdrag.mPressed = true;
			listdrag.mDragging = true;
			listdrag.Start();
			listdrag.OnDragDropStart();
			

			if (UICamera.currentTouch == null) UICamera.currentTouch = mTouch;
			draggingDragDropBrick = listdrag;
			mTouch = null;

			UICamera.Notify(gameObject, "OnPress", false);
			UICamera.Notify(gameObject, "OnHover", false);
		}
	}

	protected virtual void OnDrag(Vector2 delta)
	{
		// We can't drag this object or the UICamera is in the mode where
		// multiple touches are handled separately
		if (!mDragging || !base.enabled || mTouch != UICamera.currentTouch) return;

		if (this.BucketItem == null)
			return;


		// Notify the widget container that there was a drag event

		{
			OnDragDropMove(delta * mRoot.pixelSizeAdjustment);
		}
	}

	/// <summary>
	/// End the drag event.
	/// </summary>

	protected virtual void OnDragEnd()
	{
		// A part whose element is Red under collision checking is cancelled and removed. Otherwise
		// StopDragging runs with isCancel defaulting to true: the clone is destroyed, but the part
		// already in the model stays.
		if (!base.enabled || mTouch != UICamera.currentTouch) return;

		if (this.BucketItem == null)
			return;

		if (partGO != null)
		{
			LDrawPart partInfo = partGO.GetComponent<DrawableElement>().LDrawPart;

			if (Preferences.Instance.BelleMexConfig.UseCollisionCheck
								&& GameWorld.Current.LDrawPartToDrawableElementDic.ContainsKey(partInfo) 
								&& GameWorld.Current.LDrawPartToDrawableElementDic[partInfo].State == DrawableElementState.Red)
			{
				handleCancel();
				return;
			}
			
		}

		StopDragging(UICamera.hoveredObject);
	}

	/// <summary>
	/// Stop the dragging operation.
	/// </summary>

	public void StopDragging(GameObject go, bool isCancel = true)
	{
		// Clears drag state in the selection manager and drops part and partGO, so later cancels
		// no longer reach the placed brick. The clone is destroyed on a cancel or when
		// repeat-insert is off; on a placement with repeat-insert on, mDragging is re-armed so the
		// same clone carries a fresh part.
		if (mDragging)
		{
			mDragging = false;
			SelectionManager.Instance.IsOnDraggingBrick = false;
			SelectionManager.Instance.DraggingBrick = null;
			SelectionManager.Instance.ClearPreviousPointingBricks();

			if (partGO != null && isCancel == true)
			{
				SelectionManager.Instance.clearSelection();
			}

			partGO = null;
			part = null;
			if (!Preferences.Instance.BelleMexConfig.IsRepeatToInsertingBrick || isCancel == true)
			{
				draggingDragDropBrick = null;
				NGUITools.Destroy(gameObject);
			}
			else
			{
				if(Preferences.Instance.BelleMexConfig.IsRepeatToInsertingBrick == true && isCancel == false)
				mDragging = true;
			}
		}
	}
}
