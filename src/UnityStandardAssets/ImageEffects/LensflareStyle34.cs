namespace UnityStandardAssets.ImageEffects
{
    //I had to rename that else things like SendMessage("SetLensflareStyle34"); won't work
    public enum LensflareStyle34
    {
        /// <summary>
        /// Values are implicit, starting at 0 with Ghosting.
        /// </summary>
        Ghosting,
        Anamorphic,
        Combined,
    }
}
