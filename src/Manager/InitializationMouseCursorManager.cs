/*
 * Keeps a requested cursor state and applies the matching texture and hotspot to the system cursor
 * on the next frame. SetCursor and SetDefaultCursor only assign CursorState, which raises a flag
 * when the value actually changes. Update then clears the flag and calls UpdateCursor. As a
 * result, several changes within one frame lead to a single Cursor.SetCursor call with the last
 * state.
 */
using Studio.UI.Handler;
using UnityEngine;
using UnityEngine.Serialization;

namespace Manager
{
    public class InitializationMouseCursorManager : MonoBehaviour, ICursorHandler<MouseCursorManager.MouseState>
    {
        /// <summary>
        /// True only between a state change and the next Update.
        /// </summary>
        private bool _isNeedUpdateCursor = false;
        
        // 커서 액적에 사용할 Texture2D
        [FormerlySerializedAs("cursorByDefaultCursor")] [SerializeField] private Texture2D _cursorByDefaultCursor;
        [FormerlySerializedAs("cursorByDefaultSelect")] [SerializeField] private Texture2D _cursorByDefaultSelect;
        [FormerlySerializedAs("cursorForHandDefault")] [SerializeField] private Texture2D _cursorForHandDefault;
        [FormerlySerializedAs("cursorForHandGrab")] [SerializeField] private Texture2D _cursorForHandGrab;
        [FormerlySerializedAs("cursorForLink")] [SerializeField] private Texture2D _cursorForLink;
        [FormerlySerializedAs("cursorForResize_DiagonalLeftTop")] [SerializeField] private Texture2D _cursorForResizeDiagonalLeftTop;
        [FormerlySerializedAs("cursorForResize_DiagonalRightTop")] [SerializeField] private Texture2D _cursorForResizeDiagonalRightTop;
        [FormerlySerializedAs("cursorForResize_Horizontal")] [SerializeField] private Texture2D _cursorForResizeHorizontal;
        [FormerlySerializedAs("cursorForResize_Vertical")] [SerializeField] private Texture2D _cursorForResizeVertical;
        [FormerlySerializedAs("cursorForTextEdit")] [SerializeField] private Texture2D _cursorForTextEdit;

        /// <summary>
        /// Starts at Normal with the flag false, so no cursor texture is set until a different
        /// state is requested. Calling SetDefaultCursor at startup therefore does nothing.
        /// </summary>
        private MouseCursorManager.MouseState _cursorState = MouseCursorManager.MouseState.Normal;

        private MouseCursorManager.MouseState CursorState
        {
            get => _cursorState;
            set
            {
                // Assigning the current value leaves the flag untouched, so the texture is not
                // reapplied.
                if ( _cursorState == value ) return;
                _cursorState = value;
                _isNeedUpdateCursor = true;
            }
        }

        // Method to allow external code to set the cursor
        public void SetCursor(MouseCursorManager.MouseState cursor)
        {
            this.CursorState = cursor;
        }
        
        // Reset to default cursor (call this from anywhere you want to return to default)
        public void SetDefaultCursor()
        {
            this.CursorState = MouseCursorManager.MouseState.Normal;
        }

        /// <summary>
        /// The Vector2 passed to Cursor.SetCursor is the hotspot in pixels from the texture's
        /// top-left corner. Each case ends the method, whether it uses break or return.
        /// </summary>
        private void UpdateCursor()
        {

            switch ( CursorState )
            {
                case MouseCursorManager.MouseState.None:
                    // None uses the default cursor texture, while Normal below uses the select
                    // texture.
                    Cursor.SetCursor(_cursorByDefaultCursor, new Vector2(4f, 1f), CursorMode.Auto);
                    return;
                case MouseCursorManager.MouseState.Link:
                    Cursor.SetCursor(_cursorForLink, new Vector2(11f, 6f), CursorMode.Auto);
                    return;
                case MouseCursorManager.MouseState.Normal:
                    Cursor.SetCursor(_cursorByDefaultSelect, new Vector2(4f, 1f), CursorMode.Auto);
                    return;
                case MouseCursorManager.MouseState.TextEdit:
                    Cursor.SetCursor(_cursorForTextEdit, new Vector2(15f, 15f), CursorMode.Auto);
                    return;
                case MouseCursorManager.MouseState.Resize_Horizontal:
                    Cursor.SetCursor(_cursorForResizeHorizontal, new Vector2(15f, 15f), CursorMode.Auto);
                    break;
                case MouseCursorManager.MouseState.Resize_Vertical:
                    Cursor.SetCursor(_cursorForResizeVertical, new Vector2(15f, 15f), CursorMode.Auto);
                    break;
                case MouseCursorManager.MouseState.Resize_DiagonalLeftTop:
                    Cursor.SetCursor(_cursorForResizeDiagonalLeftTop, new Vector2(15f, 15f), CursorMode.Auto);
                    break;
                case MouseCursorManager.MouseState.Resize_DiagonalRightTop:
                    Cursor.SetCursor(_cursorForResizeDiagonalRightTop, new Vector2(15f, 15f), CursorMode.Auto);
                    break;
                case MouseCursorManager.MouseState.Hand_Default:
                    Cursor.SetCursor(_cursorForHandDefault, new Vector2(14f, 10f), CursorMode.Auto);
                    return;
                case MouseCursorManager.MouseState.Hand_Grab:
                    Cursor.SetCursor(_cursorForHandGrab, new Vector2(14f, 10f), CursorMode.Auto);
                    return;
                // These two states, and any state not listed, leave the current system cursor as
                // it is.
                case MouseCursorManager.MouseState.Tutorial_NotAllowed:
                case MouseCursorManager.MouseState.DraggingComponent:
                    return;
                default:
                    return;
            }

        }
        
        /// <summary>
        /// Unity calls this once per frame while the component is enabled.
        /// </summary>
        void Update ()
        {
            if (_isNeedUpdateCursor)
            {
                _isNeedUpdateCursor = false;
                UpdateCursor();
            }
        }
    }
}
