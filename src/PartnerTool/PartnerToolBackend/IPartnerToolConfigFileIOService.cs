namespace PartnerTool.PartnerToolBackend
{
    /// <summary>
    /// Reads and saves the partner backend settings file.
    /// </summary>
    public interface IPartnerToolConfigFileIOService
    {
        IPartnerToolConfig ReadConfigFileFromSystem();
        void UpdateConfigFileOnSystem(IPartnerToolConfig config);
    }
}
