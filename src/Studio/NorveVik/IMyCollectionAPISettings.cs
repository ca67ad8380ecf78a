/*
 * Supplies full URLs for the parts read and the item list read of the collection.
 */
namespace Studio.NorveVik
{
    public interface IMyCollectionAPISettings
    {
        public string GetMyPartsUrl { get; }
        public string GetItemListUrl { get; }
    }
}
