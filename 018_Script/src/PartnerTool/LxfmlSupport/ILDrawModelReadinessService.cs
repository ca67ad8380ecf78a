namespace PartnerTool.LxfmlSupport
{
    /// <summary>
    /// Bound at start-up beside the LDraw model services; nothing in the program asks it anything
    /// yet, so it has no members.
    /// </summary>
    public interface ILDrawModelReadinessService
    {
    }
}
