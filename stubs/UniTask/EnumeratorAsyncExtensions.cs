// Stand-in for UniTask (Cysharp.Threading.Tasks), written from the program's calls: awaiting a coroutine
// (an IEnumerator). The coroutine runs its first step at once and then one step a frame on the player
// loop; a yielded IEnumerator runs inside it, a yielded AsyncOperation is waited for until done, and any
// other yielded value waits one frame.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Cysharp.Threading.Tasks
{
    public static class EnumeratorAsyncExtensions
    {
        public static UniTask.Awaiter GetAwaiter<T>(this T enumerator) where T : IEnumerator
        {
            return ToUniTask(enumerator).GetAwaiter();
        }

        public static UniTask ToUniTask(this IEnumerator enumerator)
        {
            if (enumerator == null)
            {
                throw new ArgumentNullException(nameof(enumerator));
            }
            var promise = new Promise();
            var stack = new Stack<IEnumerator>();
            stack.Push(enumerator);
            AsyncOperation waiting = null;
            Func<bool> step = () =>
            {
                try
                {
                    if (waiting != null && !waiting.isDone)
                    {
                        return true;
                    }
                    waiting = null;
                    while (stack.Count > 0)
                    {
                        var top = stack.Peek();
                        if (!top.MoveNext())
                        {
                            stack.Pop();
                            continue;
                        }
                        if (top.Current is IEnumerator nested)
                        {
                            stack.Push(nested);
                            continue;
                        }
                        waiting = top.Current as AsyncOperation;
                        return true;
                    }
                }
                catch (Exception e)
                {
                    promise.TrySetException(e);
                    return false;
                }
                promise.TrySetResult();
                return false;
            };
            if (step())
            {
                UniTaskPlayerLoop.Add(PlayerLoopTiming.Update, step);
            }
            return new UniTask(promise);
        }
    }
}
