/*
 * A card for one selection set. The top row holds the set name with edit and delete icons, and the
 * bottom row holds a brick count with add-selected and remove-selected actions. Clicks are exposed
 * as events: a click anywhere on the card raises OnClickSelect, while clicks on the icons and
 * action labels stop propagation and raise only their own event. Enabled and selection states
 * exist only as USS classes, which the setters toggle and the action-label handlers read.
 */
using System;
using UnityEngine.UIElements;

namespace PartnerTool.UI.Controls
{
    public class SelectionSetElement : VisualElement
    {
        /// <summary>
        /// Lets UXML layouts create the element through its parameterless constructor.
        /// </summary>
        public new class SelectionSetElementUxmlFactory : UxmlFactory<SelectionSetElement, UxmlTraits>
        {
        }

        private readonly Label _brickCountLabel;
        private readonly Label _label;

        private readonly Label _addSelectedLabel;
        private readonly Label _removeSelectedLabel;

        private readonly VisualElement _editIcon;
        private readonly VisualElement _deleteIcon;

        /// <summary>
        /// Raised for any click on the card that an icon or action label has not stopped.
        /// </summary>
        public event Action OnClickSelect;

        public event Action OnClickAddSelected;
        public event Action OnClickRemoveSelected;

        public event Action OnClickEdit;
        public event Action OnClickDelete;

        public SelectionSetElement()
        {
            AddToClassList("selectionSetElement");

            // Top row
            var topRow = new VisualElement();
            topRow.AddToClassList("selectionSetElement__topRow");
            Add(topRow);

            _label = new Label("Selection Set");
            _label.AddToClassList("selectionSetElement__label");
            topRow.Add(_label);

            var iconContainer = new VisualElement();
            iconContainer.AddToClassList("selectionSetElement__iconContainer");
            topRow.Add(iconContainer);

            _editIcon = new VisualElement();
            _editIcon.AddToClassList("selectionSetElement__icon");
            _editIcon.AddToClassList("selectionSetElement__icon--edit");
            // Stopping propagation keeps an edit click from also selecting the set through the
            // root handler.
            _editIcon.RegisterCallback<ClickEvent>(evt =>
            {
                evt.StopPropagation();
                OnClickEdit?.Invoke();
            });
            iconContainer.Add(_editIcon);

            _deleteIcon = new VisualElement();
            _deleteIcon.AddToClassList("selectionSetElement__icon");
            _deleteIcon.AddToClassList("selectionSetElement__icon--delete");
            _deleteIcon.RegisterCallback<ClickEvent>(evt =>
            {
                evt.StopPropagation();
                OnClickDelete?.Invoke();
            });
            iconContainer.Add(_deleteIcon);

            // Bottom row
            var bottomRow = new VisualElement();
            bottomRow.AddToClassList("selectionSetElement__bottomRow");
            Add(bottomRow);

            var brickCounter = new VisualElement();
            brickCounter.AddToClassList("selectionSetElement__brickCounter");
            bottomRow.Add(brickCounter);

            var brickIcon = new VisualElement();
            brickIcon.AddToClassList("selectionSetElement__brickIcon");
            brickCounter.Add(brickIcon);

            _brickCountLabel = new Label("0");
            _brickCountLabel.AddToClassList("selectionSetElement__brickCountLabel");
            brickCounter.Add(_brickCountLabel);

            _addSelectedLabel = new Label("+ Add selected");
            _addSelectedLabel.AddToClassList("selectionSetElement__actionText");
            _addSelectedLabel.RegisterCallback<ClickEvent>(evt =>
            {
                evt.StopPropagation();
                // The enabled class is the only gate. Before any SetAddSelectedEnabled(true) call
                // the label has neither class, so the click is swallowed and no event fires.
                if (_addSelectedLabel.ClassListContains("selectionSetElement__actionText--enabled"))
                    OnClickAddSelected?.Invoke();
            });
            bottomRow.Add(_addSelectedLabel);

            _removeSelectedLabel = new Label("÷ Remove selected");
            _removeSelectedLabel.AddToClassList("selectionSetElement__actionText");
            _removeSelectedLabel.RegisterCallback<ClickEvent>(evt =>
            {
                evt.StopPropagation();
                // Uses the same class-based gate as the add action, set by
                // SetRemoveSelectedEnabled.
                if (_removeSelectedLabel.ClassListContains("selectionSetElement__actionText--enabled"))
                    OnClickRemoveSelected?.Invoke();
            });
            bottomRow.Add(_removeSelectedLabel);

            // Registered on the root in the default bubble phase, so it runs after child handlers
            // and is skipped when they stop propagation.
            RegisterCallback<ClickEvent>(evt => { OnClickSelect?.Invoke(); });
        }

        public void SetName(string name)
        {
            _label.text = name;
        }

        /// <summary>
        /// Shows the count as plain text with no grouping: 1200 shows as "1200".
        /// </summary>
        public void SetNumberBricks(int numberBricks)
        {
            _brickCountLabel.text = numberBricks.ToString();
        }

        /// <summary>
        /// Swaps the enabled and disabled classes so exactly one is present afterwards. The enabled
        /// one decides whether clicks raise OnClickAddSelected.
        /// </summary>
        public void SetAddSelectedEnabled(bool enabled)
        {
            if (enabled)
            {
                _addSelectedLabel.RemoveFromClassList("selectionSetElement__actionText--disabled");
                _addSelectedLabel.AddToClassList("selectionSetElement__actionText--enabled");
            }
            else
            {
                _addSelectedLabel.RemoveFromClassList("selectionSetElement__actionText--enabled");
                _addSelectedLabel.AddToClassList("selectionSetElement__actionText--disabled");
            }
        }

        public void SetRemoveSelectedEnabled(bool enabled)
        {
            if (enabled)
            {
                _removeSelectedLabel.RemoveFromClassList("selectionSetElement__actionText--disabled");
                _removeSelectedLabel.AddToClassList("selectionSetElement__actionText--enabled");
            }
            else
            {
                _removeSelectedLabel.RemoveFromClassList("selectionSetElement__actionText--enabled");
                _removeSelectedLabel.AddToClassList("selectionSetElement__actionText--disabled");
            }
        }

        /// <summary>
        /// Only toggles the disabled class. The icon's click handler does not check this class, so
        /// OnClickEdit still fires while the icon is shown disabled.
        /// </summary>
        public void SetEditEnabled(bool enabled)
        {
            if (enabled)
                _editIcon.RemoveFromClassList("selectionSetElement__icon--disabled");
            else
                _editIcon.AddToClassList("selectionSetElement__icon--disabled");
        }

        /// <summary>
        /// As with edit, this changes styling only; delete clicks still raise OnClickDelete.
        /// </summary>
        public void SetDeleteEnabled(bool enabled)
        {
            if (enabled)
                _deleteIcon.RemoveFromClassList("selectionSetElement__icon--disabled");
            else
                _deleteIcon.AddToClassList("selectionSetElement__icon--disabled");
        }

        /// <summary>
        /// The three ShowAs methods leave at most one of the partial and full selection classes on
        /// the card.
        /// </summary>
        public void ShowAsNotSelected()
        {
            RemoveFromClassList("selectionSetElement--partiallySelected");
            RemoveFromClassList("selectionSetElement--fullySelected");
        }

        public void ShowAsPartiallySelected()
        {
            AddToClassList("selectionSetElement--partiallySelected");
            RemoveFromClassList("selectionSetElement--fullySelected");
        }

        public void ShowAsFullySelected()
        {
            AddToClassList("selectionSetElement--fullySelected");
            RemoveFromClassList("selectionSetElement--partiallySelected");
        }
    }
}
