namespace Studio.DataModel.Contexts
{
    /// <summary>
    /// A snapshot of the application state and the loaded model, taken for a report.
    /// </summary>
    public class ApplicationContext
    {
        public ApplicationState ApplicationState { get; }
        public ModelContext LoadedModelContext { get; }

        public ApplicationContext(ApplicationState applicationState, ModelContext loadedModelContext)
        {
            ApplicationState = applicationState;
            LoadedModelContext = loadedModelContext;
        }
    }
}
