namespace PartnerTool.OfficialBricks
{
    /// <summary>
    /// Loads the official parts and resolves a part name to its file path.
    /// </summary>
    public interface IOfficialPartsLoader
    {
        void LoadOfficialParts();
        bool TryGetPathValue(string pName, out string path);
    }
}
