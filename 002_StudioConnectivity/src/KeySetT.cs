namespace Studio.Connectivity
{
    /// <summary>
    /// What a set of keys (the arrow keys, or A/W/S/D) does to the selected parts: move them or
    /// rotate them. Saved in the configuration by name.
    /// </summary>
    public enum KeySetT
    {
        Move,
        Rotate
    }
}
