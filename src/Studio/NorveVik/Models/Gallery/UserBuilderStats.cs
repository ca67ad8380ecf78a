
/*
 * Public creation, view and like counts of a builder, plus a BadgeType.
 */
namespace Studio.NorveVik.Models.Gallery
{
    public class UserBuilderStats
    {
        public int PublicCreations { get; set; }
        public int PublicViews { get; set; }
        public int PublicLikes { get; set; }
        public BadgeType BadgeType { get; set; }
    }
}
