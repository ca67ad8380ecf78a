/*
 * Pairs a gallery User with that user's UserBuilderStats.
 */
namespace Studio.NorveVik.Models.Gallery
{
    public class UserBuilder
    {
        public User User { get; set; }
        public UserBuilderStats Stats { get; set; }
    }
}
