/*
 * Manages one overlay shadow instance. Show sets the panel depth, an optional tag and an optional
 * tint, then activates the shadow sprite's game object, which Awake cached beforehand. Start
 * forwards clicks from the listener as Clicked and refreshes anchors one frame later. Dispose
 * deactivates and destroys the object, and OnDestroy then raises Closed so the owner can stop
 * tracking it.
 */
using System;

using Cysharp.Threading.Tasks;

using Studio.View.Overlay;

using UnityEngine;
using UnityEngine.Serialization;

namespace UI_Script {

    public class OverlayShadow : MonoBehaviour, IOverlayShadow, IDisposable {

        #region Private Fields

        private GameObject _shadowGameObject;

        [FormerlySerializedAs("eventListenerShadow")]
        [SerializeField] private UIEventListener _eventListenerShadow;

        [FormerlySerializedAs("shadow")]
        [SerializeField] private UISprite _shadow;

        [FormerlySerializedAs("shadowColor")]
        [SerializeField]
        [Tooltip("Background sprite color when shadow color is enabled.")]
        private Color _shadowColor;

        [FormerlySerializedAs("uiPanel")]
        [SerializeField] private UIPanel _uiPanel;

        #endregion

        #region Public Event

        public event Action<IOverlayShadow> Clicked;
        public event Action<IOverlayShadow> Closed;

        #endregion

        #region Private Methods

        private void SetDepth(int depth) {
            if (_uiPanel != null) {
                _uiPanel.depth = depth;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Depth reaches the panel only when one is assigned. A null or empty tag leaves the
        /// current tag in place, and with enableShadowColor false the sprite keeps its existing
        /// color.
        /// </summary>
        public void Show(int depth = 10000, string tag = null, bool enableShadowColor = false) {
            SetDepth(depth);

            if (!string.IsNullOrEmpty(tag)) {
                _shadowGameObject.tag = tag;
            }

            if (enableShadowColor) {
                _shadow.color = _shadowColor;
            }

            _shadowGameObject.SetActive(true);
        }

        #endregion

        #region Unity Methods

        protected void Awake() {
            _shadowGameObject = _shadow.transform.gameObject;
        }

        private void Start() {
            // The listener's argument is discarded, so subscribers always receive this shadow as
            // the sender.
            _eventListenerShadow.onClick += _ => {
                Clicked?.Invoke(this);
            };

            UpdateAnchorsOnLateUpdate().Forget();
        }

        /// <summary>
        /// Anchors are refreshed one frame after Start. If the panel is unassigned or destroyed by
        /// then, the Unity null check returns early and neither panel nor sprite is updated.
        /// </summary>
        private async UniTaskVoid UpdateAnchorsOnLateUpdate() {
            await UniTask.NextFrame();

            if (!_uiPanel) {
                return;
            }

            _uiPanel.UpdateAnchors();
            _shadow.UpdateAnchors();
        }

        /// <summary>
        /// Destroy takes effect at the end of the frame, and Closed is raised from OnDestroy, not
        /// here.
        /// </summary>
        public void Dispose() {
            _shadowGameObject.SetActive(false);
            Destroy(gameObject);
        }

        /// <summary>
        /// This runs on any destruction, including one not made through Dispose, so owners are told
        /// in every case.
        /// </summary>
        private void OnDestroy() {
            Closed?.Invoke(this);
        }

        #endregion
    }

}
