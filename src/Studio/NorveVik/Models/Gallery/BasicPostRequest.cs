/*
 * Controller-method call with untyped parameters; BasicPostRequestMapper maps its properties to
 * keys such as params.
 */
namespace Studio.NorveVik.Models.Gallery
{
    public class BasicPostRequest
    {
        public string Name { get; set; }
        public string Controller { get; set; }
        public string Method { get; set; }
        public object[] Parameters { get; set; }
    }
}
