namespace PriviNex.PartUtils
{
    /// <summary>
    /// A notification without arguments.
    /// </summary>
    public delegate void VoidDelegate();
}
