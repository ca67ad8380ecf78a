// Stand-in for UniTask (Cysharp.Threading.Tasks), written from the program's calls: the namespace
// Cysharp.Threading.Tasks.Linq, which one program file imports without calling any of its members.
namespace Cysharp.Threading.Tasks.Linq
{
    public static class UniTaskAsyncEnumerable
    {
    }
}
