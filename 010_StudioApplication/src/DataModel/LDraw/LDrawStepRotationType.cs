namespace Studio.DataModel.LDraw
{
    public enum LDrawStepRotationType
    {
        Auto,
        FinalRotation,
        Abs,
        STEP,
        REL,
        ABS,
        ADD,
        END,
    }
}
