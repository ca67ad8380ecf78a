namespace Services.LDraw
{
    public interface ILDrawCopier
    {
        /// <summary>
        /// Each copy method takes the owning file (none by default: names are kept) and a deep-copy
        /// flag (shallow by default).
        /// </summary>
        LDrawModel CopyLDrawModel(LDrawModel model, LDrawFile file = null, bool isDeepCopy = false);

        LDrawStep CopyLDrawStep(LDrawStep step, LDrawFile file = null, bool isDeepCopy = false);

        LDrawPart CopyLDrawPart(LDrawPart part, LDrawFile file = null, bool isDeepCopy = false);
    }
}
