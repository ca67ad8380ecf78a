/*
 * Copies the assigned UIFlow's height and width onto this object's UIWidget, once, at Start.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace UI_Script.CustomUI.Scripts
{
    [RequireComponent(typeof(UIWidget))]
    public class SizeMatchSourceWidget : MonoBehaviour
    {
        [SerializeField] private UIFlow source;

        public void Start()
        {
            UIWidget uiWidget = GetComponent<UIWidget>();

            // If either the widget or the source is missing, the size is left as it is.
            if (uiWidget == null || source == null)
                return;

            uiWidget.height = source.height;
            uiWidget.width = source.width;
        }
    }
}
