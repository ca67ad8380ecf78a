namespace Studio.Application.Services.Collaboration
{
    /// <summary>
    /// The side of a collaboration session: the host reads what clients post and a client reads
    /// what the host posts.
    /// </summary>
    public enum CollaborationRole
    {
        Host,
        Client,
    }
}
