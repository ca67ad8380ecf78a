/*
 * Keeps an ordered list of recently opened model paths, newest last, and pairs each path by index
 * with a list of saved camera states, one per viewport. The two lists must always stay the same
 * length, so every method that adds or removes does so at the same index in both. State moves to
 * and from a single string through the string constructor and ToString: entries are separated by
 * ',' and, within an entry, the path is followed by '?'-separated camera records. Changed fires
 * after AddModel and Clear, and after Refresh only when it removed something.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Studio.DataModel.Camera;
using Studio.Application.Preferences;
using Studio.Application.Configuration.Path;
using UnityEngine;

namespace Preference
{
    public class RecentlyOpenedModels : IRecentlyOpenedModels
    {
        public event Action Changed;

        /// <summary>
        /// Parallel to RecentlyOpenedModelCameraControlList: entry i of each list describes the
        /// same model.
        /// </summary>
        public List<string> RecentlyOpenedModelPathList { get; }

        public List<List<CameraControlInfo>> RecentlyOpenedModelCameraControlList { get; }

        /// <summary>
        /// Seeds four sample models under the app directory, each with an empty camera list, so
        /// there is something to show before any history has been saved.
        /// </summary>
        public RecentlyOpenedModels()
        {
            RecentlyOpenedModelPathList = new List<string>
            {
                $"{StudioPath.AppDirectory.Instance.Path}/Sample/Commuter Rail Station.io",
                $"{StudioPath.AppDirectory.Instance.Path}/Sample/apple_macintosh_1984.io",
                $"{StudioPath.AppDirectory.Instance.Path}/Sample/Cougar.io",
                $"{StudioPath.AppDirectory.Instance.Path}/Sample/Banana.io"
            };

            RecentlyOpenedModelCameraControlList = new List<List<CameraControlInfo>>
            {
                new List<CameraControlInfo>(), new List<CameraControlInfo>(), new List<CameraControlInfo>(),
                new List<CameraControlInfo>()
            };
        }

        /// <summary>
        /// Null or empty contents keep the samples. Otherwise the samples are dropped and the
        /// string is parsed: for example "a.io?X?Y,b.io" gives a.io with two camera records built
        /// from X and Y, and b.io with none.
        /// </summary>
        public RecentlyOpenedModels(string contents) : this()
        {
            if (string.IsNullOrEmpty(contents))
                return;

            // reset if loading
            RecentlyOpenedModelPathList.Clear();
            RecentlyOpenedModelCameraControlList.Clear();
            
            string[] contentList = contents.Split(',');
            foreach (string content in contentList)
            {
                // Skips blank segments, such as one left by a trailing comma. Stored paths are not
                // trimmed.
                if (content.Trim().Length == 0)
                    continue;
                
                string[] options = content.Split('?');

                if (options.Length >= 2)
                {
                    RecentlyOpenedModelPathList.Add(options[0]);

                    var controlList = new List<CameraControlInfo>();
                    RecentlyOpenedModelCameraControlList.Add(controlList);
                    
                    for (int i = 1; i < options.Length; i++)
                        controlList.Add(new CameraControlInfo(options[i]));
                }
                else
                {
                    RecentlyOpenedModelPathList.Add(content);
                    RecentlyOpenedModelCameraControlList.Add(new List<CameraControlInfo>());
                }
            }
        }

        /// <summary>
        /// Moves an existing path to the end, or appends a new one. Its earlier camera list is
        /// carried over unless a fresh capture is requested and possible.
        /// </summary>
        public void AddModel(string modelPath, bool saveCameraControlInfo = false)
        {
            var index = RecentlyOpenedModelPathList.IndexOf(modelPath);
            List<CameraControlInfo> controlList = null;
            // The count check guards the RemoveAt below against the camera list being shorter than
            // the path list.
            if (index >= 0
                && RecentlyOpenedModelCameraControlList.Count > index)
            {
                controlList = RecentlyOpenedModelCameraControlList[index];
                RecentlyOpenedModelPathList.RemoveAt(index);
                RecentlyOpenedModelCameraControlList.RemoveAt(index);
            }

            RecentlyOpenedModelPathList.Add(modelPath);

            // With no capture requested, or no current GameWorld, the model keeps its previous
            // camera list, or an empty one if it is new.
            if (!saveCameraControlInfo || GameWorld.Current == null)
            {
                controlList ??= new List<CameraControlInfo>();
                RecentlyOpenedModelCameraControlList.Add(controlList);
            }
            else
            {
                var list = new List<CameraControlInfo>();
                // Records one camera state per viewport, in ViewportsManager order, including
                // orbit values and orthographic size and mode.
                foreach (var viewport in ViewportsManager.Instance.ViewportList)
                {
                    var controlInfo = new CameraControlInfo();
                    viewport.ViewportCameraRig.OrbitControl.exportTo(controlInfo);
                    controlInfo.OrthographicScale = viewport.ViewportCameraRig.RaycastCamera.orthographicSize;
                    controlInfo.IsOrthographicMode = viewport.ViewportCameraRig.RaycastCamera.orthographic;
                    list.Add(controlInfo);
                }

                RecentlyOpenedModelCameraControlList.Add(list);
            }

            // Only one add happens per call, so removing a single entry keeps the cap: an 11th
            // model drops the oldest, at index 0.
            if (RecentlyOpenedModelPathList.Count > 10)
            {
                RecentlyOpenedModelPathList.RemoveAt(0);
                RecentlyOpenedModelCameraControlList.RemoveAt(0);
            }

            Changed?.Invoke();
        }

        public void Refresh()
        {
            // remove model that can't be found
            List<string> pathList = new List<string>(RecentlyOpenedModelPathList);
            bool hasChanged = false;
            var index = 0;
            foreach (string path in pathList)
            {
                if (!File.Exists(path))
                {
                    hasChanged = true;
                    RecentlyOpenedModelPathList.RemoveAt(index);
                    RecentlyOpenedModelCameraControlList.RemoveAt(index);
                }
                else
                {
                    // The index advances only for kept entries because each removal shifts the
                    // later ones down. For [a (missing), b], a is removed at 0 and b is then
                    // checked at index 0.
                    index++;
                }
            }

            if (hasChanged)
            {
                Changed?.Invoke();
            }
        }

        public void Clear()
        {
            RecentlyOpenedModelPathList.Clear();
            RecentlyOpenedModelCameraControlList.Clear();
            Changed?.Invoke();
        }

        /// <summary>
        /// Inverse of the string constructor. An empty list yields "", which that constructor
        /// treats as no data and answers by restoring the samples.
        /// </summary>
        public override string ToString()
        {
            string result = "";
            for (var i = 0; i < RecentlyOpenedModelPathList.Count; i++)
            {
                var path = RecentlyOpenedModelPathList[i];
                result += path;
                for (var j = 0; j < RecentlyOpenedModelCameraControlList[i].Count; j++)
                {
                    result += "?";
                    result += RecentlyOpenedModelCameraControlList[i][j].WriteToString();
                }

                result += ",";
            }

            if (result.Length > 0)
            {
                // Drops the trailing comma left after the last entry.
                return result.Substring(0, result.Length - 1);
            }
            else
            {
                return result;
            }
        }
    }
}
