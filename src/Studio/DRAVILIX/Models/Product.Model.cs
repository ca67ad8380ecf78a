/*
 * Plain data record for a product: ids, a launch date, text, image URLs and its instruction files.
 */
using System.Collections.Generic;

namespace Studio.DRAVILIX.Models
{
    public class Product
    {
        public string Id { get; set; }
        public string ThemeId { get; set; }
        public string LaunchDate { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string BoxImageUrl { get; set; }
        public string PrimaryImageGrownupsUrl { get; set; }
        public string ModelImageUrl { get; set; }
        /// <summary>
        /// Nothing here initialises this list, so it stays null until assigned.
        /// </summary>
        public List<BuildingInstructionFile> InstructionFiles { get; set; }
    }
}
