/*
 * Asynchronous Collada export job for one model, reporting its running state and progress against
 * a total.
 */
using Cysharp.Threading.Tasks;

namespace Script.UI_Script.Exporter
{
    public interface IColladaExportJob
    {
        LDrawModel Model { get; }
        bool IsRunning { get; }
        int Progress { get; }
        int ProgressTotal { get; }

        UniTask ExportAsync();
    }
}
