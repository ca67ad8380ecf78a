namespace Studio.DataModel.BackendData
{
    /// <summary>
    /// The answer to a model upload: the new model's id and the page to edit it.
    /// </summary>
    public class ModelUploadResult
    {
        public int Id { get; set; }
        public string EditModelURL { get; set; }
    }
}
