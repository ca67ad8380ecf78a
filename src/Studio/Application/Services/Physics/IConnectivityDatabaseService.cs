/*
 * Connectivity form of the physics database contract, declaring a settable static Instance on the
 * interface itself.
 */
using Studio.Connectivity;
using Studio.Utility;
using Zenject;

namespace Studio.Application.Services.Physics
{
    public interface IConnectivityDatabaseService : IPhysicsDatabaseService<IConnectivity, ConnectivityFile>
    {
        static IConnectivityDatabaseService Instance { get; set; }
    }
}
