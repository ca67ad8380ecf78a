/*
 * Base component that ties a game object to an LDrawPart and to two mesh sets, the main one and
 * LOD1. It forwards their events to empty virtual handlers that subclasses override. SetMeshSets
 * and SetLDrawPart each unsubscribe from the previous objects before storing the new ones, so
 * repeated calls do not stack handlers. OnDestroy passes nulls to both methods to drop every
 * subscription. UpdateFromPartTransform lets outside code run the transform handler directly.
 */
using Services.LDraw;

using UnityEngine;

namespace UI_Script.World {

    // Provides data and interaction interface to a game world object generated from an LDraw part
    public class DrawableElementBase : MonoBehaviour {

        #region Public Props

        protected IMeshSet MeshSet { get; private set; }
        protected IMeshSet MeshSetLod1 { get; private set; }

        public LDrawPart LDrawPart { get; private set; }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Either argument may be null; it is stored but not subscribed. Both sets share one
        /// handler, so an override cannot tell which set changed.
        /// </summary>
        protected void SetMeshSets(IMeshSet meshSet, IMeshSet meshSetLod1) {
            if (MeshSet != null) {
                MeshSet.Changed -= HandleMeshModified;
            }

            if (MeshSetLod1 != null) {
                MeshSetLod1.Changed -= HandleMeshModified;
            }

            MeshSet = meshSet;
            MeshSetLod1 = meshSetLod1;

            if (MeshSet != null) {
                MeshSet.Changed += HandleMeshModified;
            }

            if (MeshSetLod1 != null) {
                MeshSetLod1.Changed += HandleMeshModified;
            }
        }

        /// <summary>
        /// A non-null part always gets the color subscription. Transform, visibility and selection
        /// events are added only when addToGameWorld is true. Model-modified is added only when, in
        /// addition, the part's Model is non-null and rendered as a sub-model. A null part just
        /// clears the reference.
        /// </summary>
        protected void SetLDrawPart(LDrawPart part, bool addToGameWorld) {
            if (LDrawPart != null) {
                LDrawPart.onColorChanged -= HandlePartColorChanged;
                LDrawPart.onHideChanged -= HandlePartVisibilityChanged;
                LDrawPart.TransformChanged -= HandlePartTransformChanged;
                LDrawPart.onSelectionStateChanged -= HandlePartSelectionStateChanged;
                LDrawPart.onModelModified -= HandlePartModelModified;
            }

            LDrawPart = part;

            if (part == null) {
                return;
            }

            part.onColorChanged += HandlePartColorChanged;

            if (!addToGameWorld) {
                return;
            }

            part.TransformChanged += HandlePartTransformChanged;
            part.onHideChanged += HandlePartVisibilityChanged;

            // Model is checked once, at the time of the call. A model that becomes a rendered
            // sub-model later gets no subscription unless SetLDrawPart is called again.
            var model = part.Model;
            
            if (model != null && model.IsRenderedAsSubModel) {
                part.onModelModified += HandlePartModelModified;
            }

            part.onSelectionStateChanged += HandlePartSelectionStateChanged;
        }
        
        #endregion

        #region Private Methods

        /// <summary>
        /// These defaults do nothing, so a subclass reacts only to the events it overrides.
        /// </summary>
        protected virtual void HandleMeshModified() {}

        #endregion
        
        #region Event Handlers

        protected virtual void HandlePartColorChanged() {}
        protected virtual void HandlePartVisibilityChanged() {}
        protected virtual void HandlePartTransformChanged() {}
        protected virtual void HandlePartSelectionStateChanged(LDrawPart part) {}
        protected virtual void HandlePartModelModified(LDrawPart part) {}

        #endregion

        #region Public Methods

        // Some places (that we cannot modify) might modify the world transform of a part game object (silently)
        // Notify this element so that it remains synced to the part's transform
        public void UpdateFromPartTransform() {
            HandlePartTransformChanged();
        }

        #endregion
        
        #region Unity Methods

        /// <summary>
        /// Subclasses overriding this must call base, or the part and mesh sets keep invoking
        /// handlers on a destroyed component.
        /// </summary>
        protected virtual void OnDestroy() {
            SetMeshSets(null, null);
            SetLDrawPart(null, false);
        }

        #endregion
        
    }

}
