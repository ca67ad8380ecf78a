namespace Services.LDraw
{
    /// <summary>
    /// Reads a model's readiness from its own load progress, which asks the flattening service for
    /// every brick and so also requests the flattening of those not done yet.
    /// </summary>
    public class LDrawModelReadinessService : ILDrawModelReadinessService
    {
        public bool IsModelReady(LDrawModel model, out int totalBricks, out int readyBricks)
        {
            if (model == null)
            {
                totalBricks = 0;
                readyBricks = 0;
                return false;
            }

            return model.GetLoadProgress(out totalBricks, out readyBricks);
        }
    }
}
