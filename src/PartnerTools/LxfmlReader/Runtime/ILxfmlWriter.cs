/*
 * A contract for serializing an LxfmlDoc into raw `.lxfml` text, reporting success through its
 * return value.
 */
using PartnerTools.LxfmlReader.Runtime.DataModels;

namespace PartnerTools.LxfmlReader.Runtime
{
    public interface ILxfmlWriter
    {
        /// <summary>
        /// The groupInfoInConfigurations and verbose flags are passed to each implementation, and
        /// their effect depends on that implementation.
        /// </summary>
        bool TryWrite(LxfmlDoc lxfml, out string rawLxfml, bool groupInfoInConfigurations, bool verbose);
    }
}
