/*
 * Drags its GameObject with the mouse from pointer down to pointer up. Each frame it adds the
 * screen-space mouse movement to the object's world position, so it tracks the cursor one-to-one
 * only where world units match screen pixels.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace PriviNex.UI
{
    public class Draggable : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        private Vector3 _lastPos;
        private bool    _inDrag;

        private void Update()
        {
            if (!_inDrag)
                return;

            var delta = Input.mousePosition - _lastPos;
            _lastPos =  Input.mousePosition;
            gameObject.transform.position += delta;
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            _lastPos = Input.mousePosition;
            _inDrag  = true;
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            _inDrag = false;
        }
    }
}
