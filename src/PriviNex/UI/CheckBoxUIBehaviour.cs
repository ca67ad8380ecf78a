/*
 * Toggles a checkbox on each click, shows the matching checked or unchecked sprite, then raises
 * OnClicked with itself.
 */
using UnityEngine;

namespace PriviNex.UI
{
    public delegate void CheckBoxDelegate(CheckBoxUIBehaviour checkBox);

    public class CheckBoxUIBehaviour : MonoBehaviour
    {
        public event CheckBoxDelegate OnClicked;

        [SerializeField]
        UISprite boxSprite;

        public bool IsChecked { get; private set; }

        void OnClick()
        {
            SetChecked(!IsChecked);
            // Raised after the toggle, so handlers read the new IsChecked.
            OnClicked?.Invoke(this);
        }

        void SetChecked(bool bIsChecked)
        {
            IsChecked = bIsChecked;
            if (IsChecked)
                boxSprite.spriteName = "checkbox-checked";
            else
                boxSprite.spriteName = "checkbox-unchecked";
        }
    }
}
