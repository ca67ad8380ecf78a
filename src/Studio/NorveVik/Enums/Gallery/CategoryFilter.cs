/*
 * Category filters zero through ten in order, while AFOLDesignerProgram and StaffPicks sit apart
 * at 1000 and 2000.
 */
namespace Studio.NorveVik.Enums.Gallery
{
    public enum CategoryFilter
    {
        Popular,
        Vehicle,
        Military,
        Space,
        Mecha,
        Building,
        Animal,
        Character,
        Seasonal,
        Life,
        Misc,
        AFOLDesignerProgram = 1000,
        StaffPicks = 2000,
    }
}
