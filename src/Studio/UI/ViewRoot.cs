/*
 * A MonoBehaviour that owns a UIDocument. Populate loads a visual tree asset, and the panel scale
 * is recomputed then and whenever the screen size changes. When the optional scaler supplies a
 * custom scale, a private copy of the panel settings carries it; otherwise the original settings
 * are restored. Enabling the component raises VisualTreeReloaded, and destroying it frees the copy
 * and raises ViewDestroyed.
 */
using System;
using Beltarel.Core;
using UnityEngine;
using UnityEngine.UIElements;

namespace Studio.UI
{
    public class ViewRoot : MonoBehaviour, IViewRoot
    {
        [SerializeField] private UIDocument _uiDocument;
        
        public float SortingOrder
        {
            get => _uiDocument.sortingOrder;
            set => _uiDocument.sortingOrder = value;
        }

        /// <summary>
        /// Stored as UnityEngine.Object for the inspector, and used only when it implements
        /// IViewScaler.
        /// </summary>
        [SerializeField, Expandable(false, null, true, false, typeof(IViewScaler))]
        private UnityEngine.Object _viewScaler;

        private PanelSettings _originalPanelSettings;
        private PanelSettings _copyPanelSettings;

        public VisualElement RootVisualElement => _uiDocument.rootVisualElement;

        /// <summary>
        /// Unity's overloaded equality makes this true once the UIDocument has been destroyed, not
        /// only when the field is unset.
        /// </summary>
        public bool IsDestroyed => _uiDocument == null;

        public event Action VisualTreeReloaded;
        public event Action ViewDestroyed;

        public void Populate(VisualTreeAsset visualTreeAsset)
        {
            _uiDocument.visualTreeAsset = visualTreeAsset;
            UpdateScale();
        }

        private Vector2 _lastScreenSize;
        
        private void UpdateScale()
        {
            if (_viewScaler is IViewScaler viewScaler &&
                viewScaler.CalculateCustomScaleFactor(out var scale, out var scaleMode))
            {
                // The copy is made once and reused on later size changes.
                if (!_copyPanelSettings)
                {
                    // Scale is written to a copy because the original PanelSettings asset may be
                    // shared by other documents.
                    _copyPanelSettings = Instantiate(_originalPanelSettings);
                }

                _copyPanelSettings.scaleMode = scaleMode;
                _copyPanelSettings.scale = scale;
                
                _uiDocument.panelSettings = _copyPanelSettings; 
            }
            else
            {
                _uiDocument.panelSettings = _originalPanelSettings;
            }

            // Remembered so Update can detect the next resize.
            _lastScreenSize = new Vector2(Screen.width, Screen.height);
        }

        private void Update()
        {
            if (_lastScreenSize.x != Screen.width || _lastScreenSize.y != Screen.height)
            {
                UpdateScale();
            }
        }

        private void Awake()
        {
            // Captured here so the original settings are kept before UpdateScale can replace them
            // with the copy.
            _originalPanelSettings = _uiDocument.panelSettings;
        }

        public void Destroy()
        {
            Destroy(gameObject);
        }

        private void OnEnable()
        {
            VisualTreeReloaded?.Invoke();
        }

        private void OnDestroy()
        {
            // The copy is a runtime instance, so it is destroyed together with the view.
            if (_copyPanelSettings)
            {
                Destroy(_copyPanelSettings);
            }

            ViewDestroyed?.Invoke();
        }
    }
}
