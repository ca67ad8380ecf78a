namespace UnityStandardAssets.ImageEffects
{
    //I had to rename that else things like SendMessage("SetTweakMode34"); won't work
    public enum TweakMode34
    {
        /// <summary>
        /// Basic is 0 and Complex is 1, by declaration order.
        /// </summary>
        Basic,
        Complex,
    }
}
