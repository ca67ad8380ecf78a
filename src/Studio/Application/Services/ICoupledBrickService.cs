using System.Collections.Generic;

namespace Studio.Application.Services
{
    /// <summary>
    /// Maps a part number to its coupled variants.
    /// </summary>
    public interface ICoupledBrickService
    {
        ICollection<string> GetCoupledItems(string ldrawItemNo); // returns 2 LDraw item numbers: <set>.dat and <set>c.dat. only one of them is included in PriviNex database. 
    }
}
