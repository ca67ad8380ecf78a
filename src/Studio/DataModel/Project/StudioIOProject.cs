namespace Studio.DataModel.Project
{
    /// <summary>
    /// Names inside a project archive (.io, a zip file).
    /// </summary>
    public static class StudioIOProject
    {
        /// <summary>
        /// Password for reading encrypted project archives. None is set here, so only archives
        /// written without a password (as this program writes them) can be read.
        /// </summary>
        public static string ArchivePassword { get; set; }

        /// <summary>
        /// Entry holding the preview image of the model.
        /// </summary>
        public const string ArchivePreviewName = "thumbnail.png";

        /// <summary>
        /// Entry holding the file information (version and the like).
        /// </summary>
        public const string ArchiveInfoName = ".info";
    }
}
