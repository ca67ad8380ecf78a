using Studio.Common.Client;

namespace Studio.Relay.API
{
    /// <summary>
    /// Full URLs of the relay service operations: the base path of the configuration followed by
    /// each operation's sub-path.
    /// </summary>
    public interface IStudioRelayAPIConfiguration : IAPIClientConfiguration
    {
        string CreateSessionUrl { get; }
        string GetSessionInfoUrl { get; }
        string ListClientActionsUrl { get; }
        string ListHostActionsUrl { get; }
        string PutClientActionUrl { get; }
        string PutHostActionUrl { get; }
        string TerminateSessionUrl { get; }
    }
}
