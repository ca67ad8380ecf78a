/*
 * One page of models, with a total count and start index.
 */
namespace Studio.NorveVik.Models.Gallery
{
    public class UserModelList
    {
        public int TotalCount { get; set; }
        public int StartIndex { get; set; }
        public UserModel[] Models { get; set; }
    }
}
