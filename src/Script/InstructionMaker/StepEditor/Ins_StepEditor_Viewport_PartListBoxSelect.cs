/*
 * Drives rubber-band selection of part items in the step-editor viewport through UI event
 * callbacks. A press records the start point, and a drag start snapshots the part items with their
 * colliders and shows the box sprite. Each drag event recomputes the box in UI-camera world space,
 * resizes the sprite, and adds or removes parts in SelectionManager by overlap. A scroll during a
 * drag sets a flag, and the box is recomputed in LateUpdate. A click clears the selection. A
 * separate helper finds the part item nearest the mouse on the mouse's row.
 */
using System.Linq;
using System.Collections.Generic;
using Beltarel.Core;
using Studio.DataModel.Math;
using UnityEngine;

namespace Script.InstructionMaker.StepEditor
{
    public class Ins_StepEditor_Viewport_PartListBoxSelect : MonoBehaviour
    {
        
        [SerializeField] private UISprite _areaSelectionBox;
        [SerializeField] private Transform _partViewParent;
        
        /// <summary>
        /// Snapshot taken in OnDragStart; part items created after that are ignored until the next
        /// drag.
        /// </summary>
        private List<(Ins_StepEditor_PartItem, BoxCollider)> _partViews;

        private readonly Edge2d[] _rectEdges = new Edge2d[4];
        private Camera _uiCamera;
        private Vector2 _dragStartMousePos;
        private const int k_RectEdgeCount = 4;
        private bool _isDraggingBox;
        private bool _needsBoxUpdate;
        

        private void Start()
        {
            // 마우스 휠로 zoom되는 등의 이유로 카메라 transform 변경시 박스 UI 갱신 용도
            _uiCamera = UICamera.list.buffer[0].cachedCamera;
            UICamera.onScroll += UICamera_OnScroll;
        }

        private void OnPress()
        {
            // Stored in screen pixels, the same space that GetSelectionBoxRect reads
            // Input.mousePosition in.
            _dragStartMousePos.x = Input.mousePosition.x;
            _dragStartMousePos.y = Input.mousePosition.y;
        }

        private void OnClick()
        {
            SelectionManager.Instance.clearSelection();
        }

        private void OnDragStart()
        {
            // Pairs each part item with its BoxCollider once, so that each drag update can read
            // the bounds directly.
            _partViews = _partViewParent.GetComponentsInChildren<Ins_StepEditor_PartItem>()
                .Select(i => (i, i.GetComponent<BoxCollider>())).ToList();
            
            _areaSelectionBox.gameObject.SetActive(true);
            
            _isDraggingBox = true;
        }
       
        private void OnDragEnd()
        {
            _areaSelectionBox.gameObject.SetActive(false);
            // Parts selected during the drag stay selected after it ends.
            _isDraggingBox = false;
        }
        
        private void OnDrag(Vector2 delta)
        {
            UpdateSelectionBox();
        }

        private void UICamera_OnScroll(GameObject go, float delta)
        {
            // Only sets a flag; the box is rebuilt in LateUpdate, after the camera has moved.
            if (_isDraggingBox)
                _needsBoxUpdate = true;
        }
        
        private void LateUpdate()
        {
            // update selection box at the end of frame to ensure we have the most recent camera transform state
            if (_isDraggingBox && _needsBoxUpdate)
            {
                UpdateSelectionBox();
            }
        }

        private void UpdateSelectionBox()
        {
            // The flag is cleared first, so a drag update in the same frame stops LateUpdate from
            // rebuilding the box again.
            _needsBoxUpdate = false;
            
            GetSelectionBoxRect(out var localSize, out var worldRect);
            UpdateSelectionBoxVisual(worldRect, localSize);
            UpdateSelectedParts(worldRect);
        }
        
        private void UpdateSelectedParts(Rect worldRect)
        {
            foreach (var (partView, partViewBoxCollider) in _partViews)
            {
                var partBounds = partViewBoxCollider.bounds;
                // Drops z so that the collider's world bounds can be compared with the box rect in
                // the XY plane.
                var partViewWorldRect = new Rect(partBounds.min.ToXY(), partBounds.size.ToXY());
                var partItemMeta = partView.PartItemMeta;
                var part = partItemMeta.Part;
                
                // Rect.Overlaps uses strict comparisons, so a part that only touches the box edge
                // does not count.
                var overlaps = partViewWorldRect.Overlaps(worldRect);
                var isSelected = part.IsSelected;
                
                // SelectionManager is called only when a part's state must change, so parts
                // already in the right state are left alone.
                if (overlaps && !isSelected)
                {
                    SelectionManager.Instance.addToSelection(part, false);
                }
                else if (!overlaps && isSelected)
                {
                    SelectionManager.Instance.removeFromSelection(part, false);
                }                
            }
        }

        private void UpdateSelectionBoxVisual(Rect worldRect, Vector2 localSize)
        {
            // 선택 박스 UI는 UI camera 기준 world 좌표를 사용한다.
            _areaSelectionBox.transform.position =
                new Vector3(worldRect.xMin, worldRect.yMax);

            // 선택 박스는 픽셀 단위로 표시한다.
            _areaSelectionBox.width = Mathf.RoundToInt(localSize.x);
            // Rounds to whole units because the sprite's width and height are integers.
            _areaSelectionBox.height = Mathf.RoundToInt(localSize.y);
        }

        private void GetSelectionBoxRect(out Vector2 localSize, out Rect worldRect)
        {
            Vector2 currentMousePos = Input.mousePosition;

            // 시작점과 현재 마우스 위치를 이용해 left/bottom, right/top 포인트를 결정한다.
            var screenMinX = Mathf.Min(_dragStartMousePos.x, currentMousePos.x);
            var screenMaxY = Mathf.Max(_dragStartMousePos.y, currentMousePos.y);
            var screenMaxX = Mathf.Max(_dragStartMousePos.x, currentMousePos.x);
            var screenMinY = Mathf.Min(_dragStartMousePos.y, currentMousePos.y);

            // UI camera 기준 world 좌표로 변환해 UI 배치용 박스 크기를 계산한다.
            var minPoint = _uiCamera.ScreenToWorldPoint(new Vector3(screenMinX, screenMinY)).ToXY();
            var maxPoint = _uiCamera.ScreenToWorldPoint(new Vector3(screenMaxX, screenMaxY)).ToXY();

            Vector2 worldSize = maxPoint - minPoint;
            // InverseTransformVector turns the world size into the sprite's local units, so that
            // the width and height follow the transform's scale.
            localSize = _areaSelectionBox.transform.InverseTransformVector(worldSize.AsXY()).ToXY();
            // Built from the ordered corners, so the rect's width and height are never negative.
            worldRect = new Rect(minPoint, worldSize);
        }

        /// <summary>
        /// Considers only items whose vertical span holds the mouse y, with the bottom edge
        /// inclusive and the top edge exclusive. From those it returns the item whose centre is
        /// horizontally closest to the mouse, or null if none qualifies.
        /// </summary>
        public Ins_StepEditor_PartItem GetNearestPartItemFromMousePointingRowForReorder()
        {
            Ins_StepEditor_PartItem nearestPartItem = null;

            // Screen -> World
            Vector2 currentMousePos = Input.mousePosition;
            var currentMouseWorldPos = _uiCamera.ScreenToWorldPoint(currentMousePos.AsXY());

            float nearestDistance = float.MaxValue;
            // Reads the children fresh on each call, independent of the drag snapshot, so this
            // also works outside a drag.
            foreach (var partItem in _partViewParent.GetComponentsInChildren<Ins_StepEditor_PartItem>())
            {
                // 위아래 바운딩 박스
                var uiWidget = partItem.GetComponent<UIWidget>();
                var cornerPoints = uiWidget.worldCorners;

                // 마우스 y 좌표가 위아래 바운딩 박스 사이에 있을 떄만 찾기
                if (currentMouseWorldPos.y >= cornerPoints[0].y && currentMouseWorldPos.y < cornerPoints[1].y)
                {
                    var distance = Mathf.Abs(currentMouseWorldPos.x - uiWidget.worldCenter.x);
                    // The strict comparison keeps the first item found when two items are equally
                    // close.
                    if (distance < nearestDistance)
                    {
                        nearestDistance = distance;
                        nearestPartItem = partItem;
                    }
                }
            }

            return nearestPartItem;
        }
    }
}
