/*
 * Quantity of one part, in one color, within a model.
 */
using Studio.NorveVik.Models.Gallery;

namespace Studio.NorveVik.Models.Gallery
{
    public class UserModelPartQuantity
    {
        public UserModelPartWithColor PartWithColor { get; set; }
        public int Quantity { get; set; }
    }
}
