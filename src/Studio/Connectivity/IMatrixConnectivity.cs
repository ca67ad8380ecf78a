namespace Studio.Connectivity
{
    ///<summary>
    /// Works with items placed in a grid.
    ///</summary>
    public interface IMatrixConnectivity
    {
        /// <summary>
        /// Compare MatrixItems against these values. The file stores dimensions minus one.
        /// </summary>
        public int Height { get; }
        public int Width { get; }
        public MatrixItem[,] MatrixItems { get; set; }
    }
}
