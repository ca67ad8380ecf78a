/*
 * Regions take zero through seven in declared order, with EuropeanUnion set apart at minus one.
 */
namespace Studio.NorveVik.Enums
{
    public enum BLRegion
    {
        AnyRegion,
        Asia,
        Africa,
        NorthAmerica,
        SouthAmerica,
        MiddleEast,
        Europe,
        AustraliaAndOceania,
        EuropeanUnion = -1
    }
}
