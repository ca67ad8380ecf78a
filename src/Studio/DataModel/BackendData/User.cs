namespace Studio.DataModel.BackendData
{
    /// <summary>
    /// A user of the online services (a model's creator, or the logged-in user).
    /// </summary>
    public class User
    {
        public int UserId { get; set; }
        public string Username { get; set; }
        public string AvatarUrl { get; set; }
    }
}
