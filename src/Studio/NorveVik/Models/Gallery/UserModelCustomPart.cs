/*
 * Custom part line: description, color id and quantity, mapped by UserModelCustomPartMapper.
 */
namespace Studio.NorveVik.Models.Gallery
{
    public class UserModelCustomPart
    {
        public string Description { get; set; }
        public int ColorID { get; set; }
        public int Quantity { get; set; }
    }
}
