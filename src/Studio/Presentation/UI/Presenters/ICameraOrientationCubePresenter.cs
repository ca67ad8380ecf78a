/*
 * Contract for a presenter that its factory builds from a view component. It exposes a settable
 * camera rotation, raises OrientationSelected with the chosen CameraOrientation, and is
 * disposable.
 */
using System;
using Studio.Presentation.Camera;
using Studio.View.SubComponents;
using UnityEngine;
using Zenject;

namespace Studio.Presentation.UI.Presenters
{
    public interface ICameraOrientationCubePresenter : IDisposable
    {
        Quaternion CameraRotation { get; set; }

        event Action<CameraOrientation> OrientationSelected;
        
        public class Factory : PlaceholderFactory<ICameraOrientationCubeViewComponent, ICameraOrientationCubePresenter>
        {
            
        }
    }
}
