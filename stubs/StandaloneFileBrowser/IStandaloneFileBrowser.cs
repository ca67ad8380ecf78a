// Stand-in for UnityStandaloneFileBrowser's IStandaloneFileBrowser (namespace SFB). The program's own
// StandaloneFileBrowserMac implements it; nothing calls through the interface, so it names no members
// (the filter type it would take, SFB.ExtensionFilter, is declared by the program itself).
namespace SFB
{
    public interface IStandaloneFileBrowser
    {
    }
}
