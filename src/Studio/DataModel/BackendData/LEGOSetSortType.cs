/*
 * Names the keys a list of sets may be sorted by, such as release year.
 */
namespace Studio.DataModel.BackendData
{
    public enum LEGOSetSortType
    {
        Name,
        ReleaseYear,
        PartCount,
        Pieces,
        Date,
    }
}
