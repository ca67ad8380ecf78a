namespace Script.UI_Script.Viewport
{
    /// <summary>
    /// LDraw colour codes the tutorials give the parts they place.
    /// </summary>
    public static class ColorType
    {
        public const int Black = 0;
        public const int Red = 4;
        public const int White = 15;
    }
}
