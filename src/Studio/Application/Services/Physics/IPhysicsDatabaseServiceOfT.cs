using System.Collections.Generic;
using Studio.Connectivity;

namespace Studio.Application.Services.Physics
{
    /// <summary>
    /// A physics database of TPhysics items read from TFile files: the physics of a model, and
    /// the custom physics that came with the loaded file.
    /// </summary>
    public interface IPhysicsDatabaseService<TPhysics, TFile> : IPhysicsDatabaseService
        where TPhysics : IPhysics
        where TFile : PhysicsFile
    {
        List<TPhysics> GetPhysicsListForModel(string modelFileName);

        void UpdateLoadedFileCustomPhysics(Dictionary<string, TFile> customPhysicsDic);
    }
}
