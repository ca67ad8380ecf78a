/*
 * A single FetchList string, which MultiPostRequestMapper maps to fetch_list.
 */
namespace Studio.NorveVik.Models.Gallery
{
    public class MultiPostRequest
    {
        public string FetchList { get; set; }
    }
}
