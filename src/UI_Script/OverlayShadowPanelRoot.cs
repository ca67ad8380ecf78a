/*
 * Creates overlay shadows as children of this root and keeps a list of the active ones. Create
 * instantiates the prefab, anchors its panel to the root, tracks it, subscribes to Closed and
 * shows it. A shadow destroyed elsewhere removes itself through HandlePanelClosed. DestroyAll
 * unsubscribes each shadow before disposing it, then clears the list in one step.
 */
using System;
using System.Collections.Generic;

using Studio.View.Overlay;

using UnityEngine;
using UnityEngine.Serialization;

namespace UI_Script {

    public class OverlayShadowPanelRoot : MonoBehaviour, IOverlayShadowRoot {

        #region Private Fields

        private readonly List<IOverlayShadow> _activeShadowPanels = new List<IOverlayShadow>();

        [FormerlySerializedAs("shadowOverlayPanelPrefab")]
        [SerializeField]
        private GameObject _shadowOverlayPanelPrefab;

        #endregion

        #region Public Props

        /// <summary>
        /// True while at least one created shadow has not been closed or cleared.
        /// </summary>
        public bool HasAtLeastOneOverlayShadowPanel => _activeShadowPanels.Count != 0;

        #endregion

        #region Public Properties

        /// <summary>
        /// Holds the root that most recently ran Awake; OnDestroy sets it back to null.
        /// </summary>
        public static OverlayShadowPanelRoot Current;

        #endregion

        #region Unity Methods

        private void Awake() {
            Current = this;
        }

        private void OnDestroy() {
            Current = null;
        }

        #endregion

        #region Public Methods

        public IOverlayShadow Create(int depth = 10000, string tag = null, bool enableShadowColor = false) {
            var shadowPanel = Instantiate(_shadowOverlayPanelPrefab, transform).GetComponent<OverlayShadow>();
            shadowPanel.GetComponent<UIPanel>().SetAnchor(transform);

            _activeShadowPanels.Add(shadowPanel);
            shadowPanel.Closed += HandlePanelClosed;
            shadowPanel.Show(depth, tag, enableShadowColor);

            return shadowPanel;
        }

        public void DestroyAll() {
            // Unsubscribing first keeps a later Closed callback from removing items from the list
            // after it has been cleared.
            foreach (var panel in _activeShadowPanels) {
                panel.Closed -= HandlePanelClosed;
                panel.Dispose();
            }

            _activeShadowPanels.Clear();
        }

        private void HandlePanelClosed(IOverlayShadow panel) {
            // Only OverlayShadow instances are added in Create, so the cast finds the tracked
            // entry. An unknown panel casts to null or is absent, and Remove then does nothing.
            _activeShadowPanels.Remove(panel as OverlayShadow);
        }

        #endregion

    }

}
