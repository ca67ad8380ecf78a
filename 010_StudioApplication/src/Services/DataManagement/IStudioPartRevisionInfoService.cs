using Studio.Application.Configuration.Path;
using Studio.DataModel.Info;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Studio.Application.Services.DataManagement
{
    /// <summary>
    /// The part transforms that changed between part library versions.
    /// </summary>
    public interface IStudioPartRevisionInfoService
    {
        /// <summary>
        /// Reads the part revision history; called once by the start-up sequence.
        /// </summary>
        void Initialize();
        Dictionary<string, Matrix4x4> GetTransformDictionary(int partDBVersion);
    }
}
