using Studio.Connectivity;

namespace Studio.Application.Services.Physics
{
    /// <summary>
    /// Parses connectivity and collider files with the reader registered for each physics type.
    /// </summary>
    public interface IPhysicsLoadingService
    {
        ConnectivityFile ParseConnectivityFile(System.IO.BinaryReader br, int readerVersion);
        ColliderFile ParseColliderFile(string[] lines);
    }
}
