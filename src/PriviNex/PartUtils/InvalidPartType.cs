namespace PriviNex.PartUtils
{
    /// <summary>
    /// How an invalid part is replaced: by one part, or split into several.
    /// </summary>
    public enum InvalidPartType
    {
        OneToOne,
        OneToMany
    }
}
