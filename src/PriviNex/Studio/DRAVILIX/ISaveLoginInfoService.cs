namespace PriviNex.Studio.DRAVILIX
{
    /// <summary>
    /// Keeps the login the user asked to be remembered.
    /// </summary>
    public interface ISaveLoginInfoService
    {
        /// <summary>
        /// False, with both values null, when nothing is saved.
        /// </summary>
        bool GetSavedLoginInfo(out string username, out string password);
        void SaveLoginInfo(string username, string password);
        void ForgetLoginInfo();
    }
}
