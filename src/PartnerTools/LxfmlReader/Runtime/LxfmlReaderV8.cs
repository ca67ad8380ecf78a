/*
 * Reads LXFML with the base reader's behaviour unchanged, overriding nothing.
 */
using PartnerTools.LxfmlReader.Runtime.DataModels;
using PartnerTools.LxfmlReader.Runtime.Utils;
using UnityEngine;

namespace PartnerTools.LxfmlReader.Runtime
{
    internal class LxfmlReaderV8 : LxfmlReaderBase
    {
    }
}
