/*
 * Supplies the partner tool config to Zenject by reading it from disk on each Create call. If no
 * file exists yet, that read writes a default file first.
 */
using Zenject;

namespace PartnerTool.PartnerToolBackend
{
    public class PartnerToolConfigFactory : IFactory<IPartnerToolConfig>
    {
        private readonly IPartnerToolConfigFileIOService _partnerToolConfigFileIOService;

        public PartnerToolConfigFactory(IPartnerToolConfigFileIOService partnerToolConfigFileIOService)
        {
            _partnerToolConfigFileIOService = partnerToolConfigFileIOService;
        }

        public IPartnerToolConfig Create() => 
            _partnerToolConfigFileIOService.ReadConfigFileFromSystem();
    }
}
