/*
 * Constant strings naming LDraw meta headers and line command keywords.
 */
namespace Services.LDraw
{
    public static class LDrawStrings
    {
        // reference LDrawMetaCommands.cs
        public const string NameHeader = "Name:";
        public const string AuthorHeader = "Author:";
        public const string NumOfBricksHeader = "NumOfBricks";
        public const string BLItemNoHeader = "BL_Item_No";
        public const string BLItemKeyHeader = "BL_Item_Key";
        public const string FlexibleTypeHeader = "FlexibleType";
        public const string BLCategoryIndexHeader = "BL_CategoryIndex";
        public const string RenderAngleOffsetHeader = "RenderAngleOffset";
        public const string IsAssemblyHeader = "IsAssembly";
        public const string CustomBrickHeader = "CustomBrick";
        /// <summary>
        /// Ends in a colon, as Name and Author do; the other headers here have no colon.
        /// </summary>
        public const string FlexibleBrickHeader = "FlexibleBrick:";
        public const string IsSubModelHeader = "IsSubModel";
        public const string ModelForGeneratedMeshHeader = "ModelForGeneratedMesh";
        public const string FlexibleBrickControlPointHeader = "FlexibleBrickControlPoint";
        public const string FlexibleBrickLockedControlPointHeader = "FlexibleBrickLockedControlPoint";
        /// <summary>
        /// Starts with the whole FlexibleBrickControlPoint text, so prefix matching must try this
        /// longer header first.
        /// </summary>
        public const string FlexibleBrickControlPointUnitLengthHeader = "FlexibleBrickControlPointUnitLength";
        
        // reference LDrawLineCommands.cs
        public const string StudioStepDescCommand = "STUDIOSTEPDESC";
        /// <summary>
        /// STEP occurs inside both STUDIOSTEPDESC and ROTSTEP, so substring matching would hit
        /// those too.
        /// </summary>
        public const string StepCommand = "STEP";
        public const string RotStepCommand = "ROTSTEP";
    }
}
