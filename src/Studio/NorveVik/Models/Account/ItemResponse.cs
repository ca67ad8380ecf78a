/*
 * Account reply that carries one string ItemId besides the base return code.
 */
using Newtonsoft.Json;

namespace Studio.NorveVik.Models.Account
{
    public class ItemResponse : AccountResponse
    {
        public string ItemId { get; set; }
    }
}
