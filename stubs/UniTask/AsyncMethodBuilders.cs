// Stand-in for UniTask (Cysharp.Threading.Tasks), written from the program's calls: the async method
// builders that let `async UniTask`, `async UniTask<T>` and `async UniTaskVoid` methods compile and run.
// The state machine runs on whatever thread resumes it, with no synchronization context captured.
using System;
using System.Runtime.CompilerServices;

namespace Cysharp.Threading.Tasks.CompilerServices
{
    /// <summary>The boxed state machine of a method that awaited something not yet complete.</summary>
    internal sealed class StateMachineRunner<TStateMachine> where TStateMachine : IAsyncStateMachine
    {
        public TStateMachine StateMachine;
        public readonly Action MoveNext;

        public StateMachineRunner()
        {
            MoveNext = Run;
        }

        private void Run()
        {
            StateMachine.MoveNext();
        }
    }

    internal static class BuilderCore
    {
        /// <summary>
        /// UniTask's own builder starts the method by calling MoveNext directly, without saving and
        /// restoring the caller's execution and synchronization contexts as
        /// AsyncTaskMethodBuilder.Start does here.
        /// </summary>
        public static void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine
        {
            // Runs the first part synchronously, with the caller's execution context restored afterwards.
            default(AsyncTaskMethodBuilder).Start(ref stateMachine);
        }

        public static Action GetMoveNext<TStateMachine>(ref object runner, ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine
        {
            if (runner is StateMachineRunner<TStateMachine> existing)
            {
                return existing.MoveNext;
            }
            var created = new StateMachineRunner<TStateMachine>();
            // The runner is stored in the builder before the state machine is copied into the box,
            // so the boxed copy (which resumes the method) sees the same runner and promise.
            runner = created;
            created.StateMachine = stateMachine;
            return created.MoveNext;
        }
    }

    public struct AsyncUniTaskMethodBuilder
    {
        private Promise _promise;
        private object _runner;
        private bool _completedSynchronously;

        public static AsyncUniTaskMethodBuilder Create()
        {
            return default;
        }

        public UniTask Task
        {
            get
            {
                if (_promise != null)
                {
                    return new UniTask(_promise);
                }
                if (_completedSynchronously)
                {
                    return UniTask.CompletedTask;
                }
                _promise = new Promise();
                return new UniTask(_promise);
            }
        }

        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine
        {
            BuilderCore.Start(ref stateMachine);
        }

        public void SetStateMachine(IAsyncStateMachine stateMachine)
        {
        }

        public void SetResult()
        {
            if (_promise == null)
            {
                _completedSynchronously = true;
                return;
            }
            _promise.TrySetResult();
        }

        public void SetException(Exception exception)
        {
            _promise ??= new Promise();
            _promise.TrySetException(exception);
        }

        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion
            where TStateMachine : IAsyncStateMachine
        {
            _promise ??= new Promise();
            awaiter.OnCompleted(BuilderCore.GetMoveNext(ref _runner, ref stateMachine));
        }

        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion
            where TStateMachine : IAsyncStateMachine
        {
            _promise ??= new Promise();
            awaiter.UnsafeOnCompleted(BuilderCore.GetMoveNext(ref _runner, ref stateMachine));
        }
    }

    public struct AsyncUniTaskMethodBuilder<T>
    {
        private Promise<T> _promise;
        private object _runner;
        private bool _completedSynchronously;
        private T _result;

        public static AsyncUniTaskMethodBuilder<T> Create()
        {
            return default;
        }

        public UniTask<T> Task
        {
            get
            {
                if (_promise != null)
                {
                    return new UniTask<T>(_promise);
                }
                if (_completedSynchronously)
                {
                    return new UniTask<T>(_result);
                }
                _promise = new Promise<T>();
                return new UniTask<T>(_promise);
            }
        }

        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine
        {
            BuilderCore.Start(ref stateMachine);
        }

        public void SetStateMachine(IAsyncStateMachine stateMachine)
        {
        }

        public void SetResult(T result)
        {
            if (_promise == null)
            {
                _completedSynchronously = true;
                _result = result;
                return;
            }
            _promise.TrySetResult(result);
        }

        public void SetException(Exception exception)
        {
            _promise ??= new Promise<T>();
            _promise.TrySetException(exception);
        }

        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion
            where TStateMachine : IAsyncStateMachine
        {
            _promise ??= new Promise<T>();
            awaiter.OnCompleted(BuilderCore.GetMoveNext(ref _runner, ref stateMachine));
        }

        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion
            where TStateMachine : IAsyncStateMachine
        {
            _promise ??= new Promise<T>();
            awaiter.UnsafeOnCompleted(BuilderCore.GetMoveNext(ref _runner, ref stateMachine));
        }
    }

    public struct AsyncUniTaskVoidMethodBuilder
    {
        private object _runner;

        public static AsyncUniTaskVoidMethodBuilder Create()
        {
            return default;
        }

        public UniTaskVoid Task => default;

        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine
        {
            BuilderCore.Start(ref stateMachine);
        }

        public void SetStateMachine(IAsyncStateMachine stateMachine)
        {
        }

        public void SetResult()
        {
        }

        public void SetException(Exception exception)
        {
            // Nobody awaits an async UniTaskVoid: its fault is reported as unobserved.
            UniTaskScheduler.PublishUnobservedTaskException(exception);
        }

        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion
            where TStateMachine : IAsyncStateMachine
        {
            awaiter.OnCompleted(BuilderCore.GetMoveNext(ref _runner, ref stateMachine));
        }

        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion
            where TStateMachine : IAsyncStateMachine
        {
            awaiter.UnsafeOnCompleted(BuilderCore.GetMoveNext(ref _runner, ref stateMachine));
        }
    }
}
