namespace Studio.Connectivity
{
    /// <summary>
    /// What a set of keys (the arrow keys, or A/W/S/D) does to the selected parts: rotate them or
    /// move them. Saved in the configuration by name. Rotate is the default (the arrow keys' set
    /// the configuration leaves unset; A/W/S/D are set to Move).
    /// </summary>
    public enum KeySetT
    {
        Rotate,
        Move
    }
}
