namespace PartnerTool.LxfmlSupport
{
    /// <summary>
    /// The bound implementation of <see cref="ILDrawModelReadinessService"/>; see there.
    /// </summary>
    public class LDrawModelReadinessService : ILDrawModelReadinessService
    {
    }
}
