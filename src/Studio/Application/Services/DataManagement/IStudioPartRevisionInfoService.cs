using System.Collections.Generic;
using UnityEngine;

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
