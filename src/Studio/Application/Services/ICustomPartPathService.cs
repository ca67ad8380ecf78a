/*
 * Returns the custom part folder paths, part names and part paths as read-only lists.
 */
using System.Collections.Generic;

namespace Studio.Application.Services
{
    public interface ICustomPartPathService
    {
        IReadOnlyList<string> GetCustomFolderPathList();
        IReadOnlyList<string> GetCustomPartsNameList();
        IReadOnlyList<string> GetCustomPartsPathList();
    }
}
