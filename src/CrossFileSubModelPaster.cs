/// <summary>
/// Bound by StudioForAllInstaller through the interfaces it implements; no caller in the program
/// asks it anything, so it has no members (copy and paste across open files goes through
/// BuildModeCopyNPasteService).
/// </summary>
public class CrossFileSubModelPaster
{
}
