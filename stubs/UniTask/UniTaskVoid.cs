// Stand-in for UniTask (Cysharp.Threading.Tasks), written from the program's calls: the result of an
// `async UniTaskVoid` method (fire and forget).
using System.Runtime.CompilerServices;
using Cysharp.Threading.Tasks.CompilerServices;

namespace Cysharp.Threading.Tasks
{
    [AsyncMethodBuilder(typeof(AsyncUniTaskVoidMethodBuilder))]
    public readonly struct UniTaskVoid
    {
        public void Forget()
        {
        }
    }
}
