/*
 * Three sort keys, where ModifiedDate follows ModelName and so takes the value three.
 */
namespace Studio.NorveVik.Enums.Gallery
{
    public enum MyModelsSortType
    {
        CreationDate = 1,
        ModelName = 2,
        ModifiedDate,
    }
}
