namespace Services.LDraw
{
    public interface ILDrawCopier
    {
        /// <summary>
        /// Each copy method takes the owning file and a deep-copy flag.
        /// </summary>
        LDrawModel CopyLDrawModel(LDrawModel model, LDrawFile file, bool isDeepCopy);

        LDrawStep CopyLDrawStep(LDrawStep step, LDrawFile file, bool isDeepCopy);

        LDrawPart CopyLDrawPart(LDrawPart part, LDrawFile file, bool isDeepCopy);
    }
}
