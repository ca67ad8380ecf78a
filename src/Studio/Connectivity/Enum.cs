using System;

namespace Studio.Connectivity
{
    public enum PhysicsType
    {
        Connectivity = 0,
        Collider,
        MatrixItem
    }

    /// <summary>
    /// The values 9, 10, 13 and 14 are kept for reading old files. They overlap bit patterns, so
    /// they cannot be combined as flags.
    /// </summary>
    [Flags]
    public enum ColliderType
    {
        ReservedV0CT9 = 9,
        ReservedV0CT10 = 10,
        ReservedV0CT13 = 13,
        ReservedV0CT14 = 14,

        /// <summary>
        /// Any value at or below this is an old-format code.
        /// </summary>
        EndOfV0 = ReservedV0CT14,

        // these numbers below are NOT the same as v0
        AABB = 1 << 8,
        Box = 1 << 12,
        OrientedBox = 1 << 13,
        Sphere = 1 << 16,
        Cylinder = 1 << 20,
    }

    /// <summary>
    /// The old codes 0 to 8 are not single bits. Only the shifted values below can be combined as
    /// flags.
    /// </summary>
    [Flags]
    public enum ConnectivityType
    {
        ReservedV0PT0 = 0,
        ReservedV0PT1 = 1,
        ReservedV0PT2 = 2,
        ReservedV0PT3 = 3,
        ReservedV0PT4 = 4,
        ReservedV0PT6 = 6,
        ReservedV0PT7 = 7,
        ReservedV0PT8 = 8,

        EndOfV0 = ReservedV0PT8,

        // these numbers below are NOT the same as v0
        Axle = 1 << 4,
        Ball = 1 << 7,
        Hole = 1 << 10,
        Stud = 1 << 13,
        Fixed = 1 << 15,
        Hinge = 1 << 18,
        Rail = 1 << 21,
        Slider = 1 << 24,

        // Kinds the native connectivity pipeline knows (see ConnectivityExtension.MapToDataModel),
        // on the bits the kinds above leave free.
        AxleHole = 1 << 5,
        Bar = 1 << 6,
        ClutchPin = 1 << 8,
        Technic_Beam = 1 << 9,
        BarHoleCircle = 1 << 11,
        BarHoleRect = 1 << 12,
        Snot = 1 << 14,
        Connectivity_Axle = 1 << 16,
        Connectivity_Hole_Cir = 1 << 17,
        Connectivity_Bar_Anyway = 1 << 19,
        Connectivity_ClutchPin = 1 << 20,
        Connectivity_Technic_Beam = 1 << 22,
        Connectivity_BarHole_Cir = 1 << 23,
        Connectivity_BarHole_Rect = 1 << 25,
        Connectivity_Snot = 1 << 26,

        // Kinds the coupled-brick service leaves out.
        Magnet = 1 << 27,
        Custom = 1 << 28,

        // The hole side of a stud connection in the native pipeline (see CreateMatrixItemTestCasesJob).
        HoleOrTechnicHole = 1 << 29,

        // Names the 018 scripts use for the kinds above: matrix items take their parent's kind, so
        // a wafer-stub hole is a Hole and a wafer stub stud a Stud; an axle hole is read as an Axle.
        // The stability test names the joint by its other side: a STUD point is a hole's item (the
        // place a stud goes in), a TUBE point a stud that a tube holds; either way it reads the
        // hole's item.
        STUD = Hole,
        TUBE = Stud,
        WaferStubStud = Stud,
        WaferStubHole = Hole,
        AXLE_HOLE = Axle,
        BAR = Bar,
        HINGE = Hinge,
        RAIL = Rail,
        SLIDE_TRACK = Slider,

        // Kinds the 018 scripts test for that no file reader gives yet; plain codes after the
        // flags above, never OR-ed.
        CHILLDINGOSE_STOP = HoleOrTechnicHole + 1,
        POLE0,
        POLE1_DOUBLE,
        PIN_HOLE,
        FRICTION,
        HINGE_CONNECTOR,
        AXLE_PIN,
        Pin,
        BrickBrickBodyCentroid,
        Brick,
        Slope,
        Plate,
        Baseplate,
        UnjoinableBrick
    }

    /// <summary>
    /// The old hole codes 0 to 3 match V0PhysicalType.Hole_Brick to Hole_Bar.
    /// </summary>
    [Flags]
    public enum HoleType
    {
        ReservedV0HT20 = 0,
        ReservedV0HT21 = 1,
        ReservedV0HT22 = 2,
        ReservedV0HT23 = 3,

        EndOfV0 = ReservedV0HT23,

        // these numbers below are NOT the same as v0
        Brick = 1 << 6,
        Plate = 1 << 12,
        TechPinSocket = 1 << 18,
        Bar = 1 << 24
    }
    
    /// <summary>
    /// These are plain codes despite the Flags attribute. For example, Stud40 (40) shares bits with
    /// Regular (10), so OR-ing them gives a wrong value.
    /// </summary>
    [Flags]
    public enum StudMatrixItemType
    {
        Regular = 10,
        Hollow = 20,
        Stud3 = 3 * 1,
        Stud40 = 10 * 4,
        Stud50 = 10 * 5,
        Stud60 = 10 * 6
    }

    /// <summary>
    /// TubeOuter (25) and the other codes overlap in their bits, so treat them as exact values
    /// rather than flags.
    /// </summary>
    [Flags]
    public enum HoleMatrixItemType
    {
        Regular = 10,
        Tube = 20,
        TubeOuter = 25,
        Anti40 = 10 * 4,
        Anti50 = 10 * 5,
        Post = 10 * 3,
    }

    /// <summary>
    /// Each shifted value here has the same name as an entry in V0AxleType, which gives the mapping
    /// from old codes.
    /// </summary>
    [Flags]
    public enum AxleType
    {
        ReservedV0AT2 = 2,
        ReservedV0AT3 = 3,
        ReservedV0AT5 = 5,
        ReservedV0AT6 = 6,
        ReservedV0AT7 = 7,
        ReservedV0AT9 = 9,
        ReservedV0AT10 = 10,
        ReservedV0AT11 = 11,
        ReservedV0AT12 = 12,
        ReservedV0AT13 = 13,
        ReservedV0AT14 = 14,
        ReservedV0AT15 = 15,
        ReservedV0AT17 = 17,

        EndOfOld = ReservedV0AT17,

        TechnicPinSocket = 1 << 6,
        TechnicPin = 1 << 8,
        TechnicPinWOHole = 1 << 10,
        AxleSocket = 1 << 12,
        Axle = 1 << 14,
        AxleWithGuard = 1 << 16,
        RoundHole = 1 << 18,
        BarForRoundHole = 1 << 20,
        Clip = 1 << (20+2),
        Bar = 1 << (20+4),
        PinSocket = 1 << (20+6),
        BarWithPinSocket = 1 << (20+8),
        Pin = 1 << (20+10),

        // Names the 018 scripts use for kinds above: a plain axle, and a pin without hole.
        AXLE = Axle,
        AXLE_WITHOUT_STOP = Axle,
        PinW = TechnicPinWOHole,

        // Kinds the stability check and the hose manipulators name that no V0 code gives; plain
        // codes after the flags above, never OR-ed.
        AXLE_END = Pin + 1,
        PIN_AXLE,
        BALL,
        BALL_NAKED,
        BALL_SMALL,
        BUSH,
        BUSH_WHITE,
        FlexibleSection,
        Length4Axle,
        M,
    }


    /// <summary>
    /// These numbers may be stored in files, so do not renumber the entries.
    /// </summary>
    public enum GridType
    {
        CoarseX15 = 0,
        CoarseX10 = 1,
        CoarseX3 = 2,
        CoarseX2 = 3,
        Coarse = 4,
        Medium = 5,
        MediumPlate = 6,
        MediumFine = 7,
        Fine = 8,

        // Kinds of connection grid the native connectivity pipeline knows (see
        // ConnectivityExtension.MapToDataModel), numbered after the grid sizes above.
        None = 9,
        InverseInstability = 10,
        Axle = 11,
        Bar = 12,
        Technic_Beam = 13,
        TJunctionBetween = 14,
        HalfPitchTJunctionBetween = 15,
        Snot = 16,
        Obsidian = 17,

        // Names the toolbar and tools use for the grid sizes above.
        Grid_Coarse = Coarse,
        Grid_Medium = Medium,
        Grid_Medium_Plate = MediumPlate,
        Grid_Fine = Fine,
        EDITING = MediumFine,
        EDITING_FINE = Fine,

        // Names the 018 scripts use for the same sizes: one brick module of 20 LDU across and 24 up
        // (BaseBrick, OneModule, LDraw studs, _20L, PaletteBrick, One, and GridE, the fifth size
        // from either end), three modules (Three), a plate height (MiniPlate), the default editing
        // grid (B, the second size from the fine end) and single LDraw units (WorldCoordinate,
        // Small, Free).
        BaseBrick = Coarse,
        OneModule = Coarse,
        LDraw = Coarse,
        _20L = Coarse,
        PaletteBrick = Coarse,
        One = Coarse,
        GridE = Coarse,
        Three = CoarseX3,
        MiniPlate = MediumPlate,
        B = MediumFine,
        WorldCoordinate = Fine,
        Small = Fine,
        Free = Fine,
    }

    /// <summary>
    /// The Hole_* entries reuse 0 to 3 and therefore equal Axle, Ball, Hole and Stud. The right
    /// meaning depends on which field the value was read from.
    /// </summary>
    public enum V0PhysicalType
    {
        Axle = 0,
        Ball = 1,
        Hole = 2,
        Stud = 3,
        Fixed = 4,
        Hinge = 6,
        Rail = 7,
        Slider = 8,

        ColliderBox = 9,
        BoundingAABB = 10,
        Comment = 11,
        Import = 12,
        ColliderSphere = 13,
        ColliderCylinder = 14,

        /// <summary>
        /// These values are category markers, kept above every single-type code.
        /// </summary>
        Collider = 100,
        Connectivity = 200,
        
        Hole_Brick = 0,
        Hole_Plate = 1,
        Hole_TechPinSocket = 2,
        Hole_Bar = 3,
    }

    /// <summary>
    /// These are the old axle codes, with gaps where codes were never assigned.
    /// </summary>
    public enum V0AxleType
    {
        TechnicPinSocket = 2,
        TechnicPin = 3,
        TechnicPinWOHole = 5,
        AxleSocket = 6,
        Axle = 7,
        AxleWithGuard = 9,
        RoundHole = 10,
        BarForRoundHole = 11,
        Clip = 12,
        Bar = 13,
        PinSocket = 14,
        BarWithPinSocket = 15,
        Pin = 17,
    }
}
