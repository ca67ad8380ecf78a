namespace Studio.DataModel.LDraw
{
    public enum LDrawStepRotationType
    {
        Auto,
        FinalRotation,
        REL,
        ADD,
        END,
        // The writer's names for the same kinds: a step without a rotation of its own ends with
        // STEP; a step with the camera's rotation (read back from ROTSTEP ABS) ends with ROTSTEP ABS.
        STEP = Auto,
        Abs = FinalRotation,
        ABS = FinalRotation,
    }
}
