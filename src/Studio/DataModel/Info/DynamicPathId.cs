/*
 * Names path identifiers; its only member names a mapping data file.
 */
namespace Studio.DataModel.Info
{
    public enum DynamicPathId
    {
        RepresentativePartsMappingDataFile,
    }
}
