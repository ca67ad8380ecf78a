using System.Collections.Generic;

namespace Script.Services.Mapping
{
    /// <summary>
    /// ContainsOutdatedParts fills its map with the same meaning that ReplaceOutdatedParts expects,
    /// old part name to up-to-date part name. Because of this, the result of the check can be
    /// passed straight to the replacement.
    /// </summary>
    public interface IOutdatedLDrawPartsUpdateService
    {
        /// <summary>
        /// Checks if any of the model's submodels contains parts with items that have been moved to another category (i.e. parts out of date)
        /// </summary>
        /// <param name="lDrawFile">Model that is checked for out of date parts</param>
        /// <param name="outdatedPartNameToUpToDatePartNameDic">If the model contains out of date parts, this is a dictionary mapping the out of date part name to its up to date counterpart</param>
        /// <returns>If the model contains parts that are out of date</returns>
        bool ContainsOutdatedParts(LDrawFile lDrawFile, out Dictionary<string, string> outdatedPartNameToUpToDatePartNameDic);
        
        /// <summary>
        /// Replaces parts contained in the model's submodels with their up to date counterparts
        /// </summary>
        /// <param name="lDrawFile">Model that is checked for out of date parts</param>
        /// <param name="outdatedPartNameToUpToDatePartNameDic">Dictionary containing the out of date part name as key and their up to date counterparts as value</param>
        void ReplaceOutdatedParts(LDrawFile lDrawFile, Dictionary<string, string> outdatedPartNameToUpToDatePartNameDic);
    }
}
