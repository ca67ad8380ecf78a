using System.Xml;
using PartnerTools.LxfmlReader.Runtime.DataModels;

namespace PartnerTools.LxfmlReader.Runtime
{
    /// <summary>
    /// Reads `.lxfml` into <see cref="LxfmlDoc"/>.
    /// </summary>
    public interface ILxfmlReader
    {
        /// <summary>
        /// Version numbers let an implementation pick format rules; returns false on failure,
        /// leaving lxfml unusable.
        /// </summary>
        bool TryRead(int majorVersion, int minorVersion, int patchVersion, in XmlNode lxfmlRootNode, out LxfmlDoc lxfml, bool verbose);
    }
}
