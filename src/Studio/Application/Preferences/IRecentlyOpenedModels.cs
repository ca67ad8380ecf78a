/*
 * Keeps a list of recently opened model paths and a list of camera control info lists. AddModel
 * stores camera info only when asked, and Changed announces updates.
 */
using Studio.DataModel.Preferences.Data;
using Studio.DataModel.Camera;
using System;
using System.Collections.Generic;

namespace Studio.Application.Preferences
{
    public interface IRecentlyOpenedModels
    {
        event Action Changed;
        List<string> RecentlyOpenedModelPathList { get; }
        List<List<CameraControlInfo>> RecentlyOpenedModelCameraControlList { get; }

        void AddModel(string modelPath, bool saveCameraControlInfo = false);
        void Refresh();
        void Clear();
    }
}
