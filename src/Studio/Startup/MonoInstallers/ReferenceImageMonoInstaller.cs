/*
 * Binds two prefab-based factories: one creates ReferenceImageView instances, and the other
 * creates lock dialogs for a given set of selectables.
 */
using System.Collections.Generic;
using Studio.DataModel.Model;
using Studio.Presentation.World;
using UnityEngine;
using Zenject;

namespace Studio.Startup.MonoInstallers
{
    public class ReferenceImageMonoInstaller : MonoInstaller
    {
        [SerializeField] private ReferenceImageView _referenceImageViewPrefab;
        [SerializeField] private LockReferenceImageDialog _lockReferenceImageDialogPrefab;

        public override void InstallBindings()
        {
            // Each Create call instantiates a new copy of the prefab and returns its
            // ReferenceImageView component.
            Container
                .BindFactory<ReferenceImageView, ReferenceImageView_Factory>()
                .FromComponentInNewPrefab(_referenceImageViewPrefab);


            // The selectables passed to Create are handed to InstantiatePrefabForComponent as an
            // extra argument, which makes them available for injection into the new dialog.
            Container
                .BindFactory<IEnumerable<ISelectable>, LockReferenceImageDialog, LockReferenceImageDialog.Factory>()
                .FromMethod((container, selectables) => container.InstantiatePrefabForComponent<LockReferenceImageDialog>(_lockReferenceImageDialogPrefab, new object[] {selectables}))
                .NonLazy();
        }
    }
}
