namespace PriviNex.UI
{
    /// <summary>
    /// Where the upload popup sends the model's parts.
    /// </summary>
    public enum UploadToMode
    {
        WantedList,
        MyStudio
    }
}
