namespace Studio.Application.Services.Physics
{
    /// <summary>
    /// A physics database (connectivity or colliders) seen without its physics and file types: the
    /// start-up step initializes every bound one, and callers ask whether a model's physics is
    /// loaded.
    /// </summary>
    public interface IPhysicsDatabaseService
    {
        /// <summary>
        /// Builds the map from model ids to physics files.
        /// </summary>
        void Initialize();

        void LoadCustomPhysics();

        bool IsPhysicsForModelLoaded(string modelFileName);
    }
}
