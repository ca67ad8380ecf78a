namespace Studio.DataModel.Contexts
{
    /// <summary>
    /// Size of the loaded model; counts are -1 when they could not be taken.
    /// </summary>
    public class ModelContext
    {
        public bool IsSubmodel { get; }
        public int Colliders { get; }
        public int Connectivities { get; }
        public int Bricks { get; }
        public int Steps { get; }

        public ModelContext(bool isSubmodel, int colliders, int connectivities, int bricks, int steps)
        {
            IsSubmodel = isSubmodel;
            Colliders = colliders;
            Connectivities = connectivities;
            Bricks = bricks;
            Steps = steps;
        }
    }
}
