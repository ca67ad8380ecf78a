/*
 * Compares a client version with the server's version list once, at construction, and stores the
 * result as two flags.
 */
using System.Collections.Generic;
using Studio.DataModel.Version;

/// <summary>
/// VersionInfoForClient, VersionInfoForServer의 비교 결과를 보여준다.
/// </summary>
public struct StudioPatchInfo
{
    public VersionInfoForClient ClientVersion { get; }
    public VersionInfoForServer ServerVersion { get; }
    public bool HasRequiredUpdates { get; }
    public bool HasUpdates { get; }

    public StudioPatchInfo(VersionInfoForClient clientVersion, VersionInfoForServer serverVersion)
    {
        ClientVersion = clientVersion;
        ServerVersion = serverVersion;

        ICollection<Version_Date> diffList = serverVersion.getNewVersionDates(clientVersion.version);

        // If the server does not accept the client's version, any newer version counts as
        // required; otherwise updates exist when newer versions do, and required ones are those
        // the server marks mandatory.
        if (!serverVersion.isMyVersionIsValid(clientVersion.version))
        {
            HasRequiredUpdates = (diffList.Count > 0);
            HasUpdates = HasRequiredUpdates;

            return;
        }

        HasUpdates = (diffList.Count > 0);
        HasRequiredUpdates = serverVersion.isHaveMandatory(clientVersion.version);
    }
}
