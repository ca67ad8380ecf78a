namespace Services.LDraw
{
    /// <summary>
    /// Tells whether a model can be shown in full: loaded, with every brick in it flattened.
    /// </summary>
    public interface ILDrawModelReadinessService
    {
        /// <summary>
        /// False while anything in the model still loads or waits for flattening; the counts give
        /// the progress (a model not yet loaded counts as 1 brick, 0 done).
        /// </summary>
        bool IsModelReady(LDrawModel model, out int totalBricks, out int readyBricks);
    }
}
