/*
 * Holds one string Id, which VisitorMapper renames to VisitorId.
 */
namespace Studio.NorveVik.Models.NPS
{
    public class Visitor
    {
        public string Id { get; set; }
    }
}
