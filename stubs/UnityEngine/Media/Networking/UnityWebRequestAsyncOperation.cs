// Stand-in for the game engine (UnityEngine.Networking): the operation a sent web request returns.
// It completes on the player loop's thread once the response is in (at once when no loop runs).
namespace UnityEngine.Networking
{
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequestAsyncOperation(UnityWebRequest request)
        {
            webRequest = request;
        }

        public UnityWebRequest webRequest { get; internal set; }

        internal void MarkDone()
        {
            if (EngineLoop.IsStarted && !EngineLoop.HasQuit)
            {
                EngineLoop.Post(Complete);
            }
            else
            {
                Complete();
            }
        }
    }
}
