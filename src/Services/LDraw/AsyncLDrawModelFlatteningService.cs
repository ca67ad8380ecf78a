/*
 * Flattens LDraw models and queues them for mesh generation, splitting the work between a
 * background thread and the main-thread tick. Callers poll RequestAndCheckModelFlattening; a model
 * that is not yet flattened is pushed onto one of two stacks, chosen by whether it already has an
 * atlas, and the call returns false until a later pass has processed it. The worker thread drains
 * its stack in batches of up to 100, sleeping 10 ms whenever the stack runs empty, while Tick
 * drains the main-thread stack in the same way. Each model's own lock guards both the flattened
 * check and the flatten itself. Dispose cancels the shared token, which ends the worker loop and
 * makes any later Tick throw.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Script.Supports;
using Zenject;

namespace Services.LDraw
{
    public class AsyncLDrawModelFlatteningService : IAsyncLDrawModelFlatteningService, IDisposable, ITickable
    {
        private readonly IModelLibrary _modelLibrary;
        private readonly ILDrawModelFlattener _flattener;
        private readonly IMeshGenerationQueueService _meshGenerator;

        private readonly ModelStack _workerThreadModelStack;
        private readonly ModelStack _mainThreadModelStack;

        private readonly CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();
        private readonly CancellationToken _cancellationToken;
        private readonly Thread _workerThread;

        public AsyncLDrawModelFlatteningService(IModelLibrary modelLibrary, ILDrawModelFlattener flattener,
            IMeshGenerationQueueService meshGenerator)
        {
            _modelLibrary = modelLibrary;
            _flattener = flattener;
            _meshGenerator = meshGenerator;

            _cancellationToken = _cancellationTokenSource.Token;

            _mainThreadModelStack = new ModelStack(_flattener, _meshGenerator);
            _workerThreadModelStack = new ModelStack(_flattener, _meshGenerator);

            // The worker starts during construction and polls its stack from then on, even before
            // any request has arrived.
            _workerThread = new Thread(WorkerThreadLoop);
            _workerThread.Name = "LDrawModelFlatteningServiceWorker";
            _workerThread.Start();

            // Publishes this object as the static instance; Dispose clears it again.
            IAsyncLDrawModelFlatteningService.Instance = this;
        }

        public bool RequestAndCheckModelFlattening(string modelFileName)
        {
            // Both LOD variants must be flattened. Because && short-circuits, the LOD1 request is
            // only made once the default variant reports that it is done.
            return RequestAndCheckModelFlattening(modelFileName, false) &&
                   RequestAndCheckModelFlattening(modelFileName, true);
        }

        public bool RequestAndCheckModelFlattening(string modelFileName, bool useLod1)
        {
            // While the model is still loading, nothing is queued and false is returned, so the
            // caller simply polls again later.
            if (!_modelLibrary.IsModelLoaded(modelFileName, useLod1, true))
            {
                return false;
            }
            LDrawModel model = _modelLibrary.GetModelForFileName(modelFileName, useLod1);
            return RequestAndCheckModelFlattening(model, useLod1);
        }

        public bool RequestAndCheckModelFlattening(LDrawModel model, bool useLod1 = false)
        {
            // A model that is not rendered as a submodel is flattened as one unit. Submodels are
            // handled below by recursing into their parts instead.
            if (!model.IsRenderedAsSubModel)
            {
                // This is the same lock that DoWork holds while flattening, so IsFlattened is
                // never read halfway through a flatten.
                lock (model)
                {
                    if (model.IsFlattened)
                    {
                        return true;
                    }
                    // Repeated polls can push the same model more than once; DoWork skips a model
                    // that is already flattened when it pops it.
                    AddModelToStack(model);
                    return false;
                }
            }

            if (!model.IsFullyLoaded)
            {
                return false;
            }
            bool isFlattened = true;
            // Every part is checked without stopping at the first false, so one call queues all
            // unfinished parts. A part with an original filename also needs that original model,
            // at the default LOD, to be flattened.
            foreach (LDrawPart part in model.SubLDrawPartsList)
            {
                if (!RequestAndCheckModelFlattening(part.PartName, useLod1)
                    || (!String.IsNullOrEmpty(part.Model.OriginalFilename) && !RequestAndCheckModelFlattening(part.Model.OriginalFilename)))
                {
                    isFlattened = false;
                }
            }
            return isFlattened;
        }

        private void AddModelToStack(LDrawModel model)
        {
            // メインスレッドの処理では出力しか生成しない上GPUのアセットに触らないといけないため、
            // GPUのアセット所有権が決まっているものだけ先にバッチ処理する
            if (model.Atlas != null)
            {
                _mainThreadModelStack.AddModelToStack(model);
            }
            else
            {
                _workerThreadModelStack.AddModelToStack(model);
            }
        }

        public void Tick()
        {
            // On the main thread, each frame processes at most 100 models from the atlas-bound
            // stack.
            _mainThreadModelStack.DoWork(_cancellationToken);
        }

        private void WorkerThreadLoop()
        {
            try
            {
                // The loop only ends through the OperationCanceledException that DoWork throws
                // once Dispose has cancelled the token.
                while (true)
                {
                    // DoWork returns false when the stack ran empty, and the sleep keeps the
                    // thread from spinning. After a full batch of 100, the loop goes straight into
                    // the next batch.
                    if (!_workerThreadModelStack.DoWork(_cancellationToken))
                        Thread.Sleep(10);
                }
            }
            catch (OperationCanceledException)
            {
            }
        }

        public void Dispose()
        {
            IAsyncLDrawModelFlatteningService.Instance = null;
            // The token was captured in the constructor, so the worker sees the cancellation on
            // its next check. Join then waits at most one second, so Dispose returns even if the
            // worker is still busy with a flatten.
            _cancellationTokenSource.Cancel();
            _cancellationTokenSource.Dispose();
            _workerThread.Join(1000);
        }

        private class ModelStack
        {
            private readonly ILDrawModelFlattener _flattener;
            private readonly IMeshGenerationQueueService _meshGenerator;

            /// <summary>
            /// LIFO: the most recently requested model is processed first. _syncRoot guards only
            /// this stack, not the models in it.
            /// </summary>
            private readonly Stack<LDrawModel> _waitingModels = new Stack<LDrawModel>();
            private readonly object _syncRoot = new object();

            public ModelStack(ILDrawModelFlattener flattener, IMeshGenerationQueueService meshGenerator)
            {
                _flattener = flattener;
                _meshGenerator = meshGenerator;
            }

            public void AddModelToStack(LDrawModel model)
            {
                // The model lock is released before the stack lock is taken, so the two locks are
                // never held at the same time here.
                lock (model)
                {
                    if (model.IsFlattened)
                    {
                        return;
                    }
                }

                lock (_syncRoot)
                {
                    _waitingModels.Push(model);
                }
            }

            public bool DoWork(CancellationToken cancellationToken)
            {
                // Processes up to 100 models per call. It returns true only when all 100
                // iterations ran without emptying the stack, and skipped models count toward the
                // 100.
                for (int i = 0; i < 100; i++)
                {
                    // Checked on every iteration, so cancellation is noticed between models rather
                    // than only between batches.
                    cancellationToken.ThrowIfCancellationRequested();
                    LDrawModel model;
                    lock (_syncRoot)
                    {
                        if (!_waitingModels.TryPop(out model))
                        {
                            return false;
                        }
                    }
                    // The flattened check is repeated here because the same model may have been
                    // pushed several times before its first pop.
                    lock (model)
                    {
                        if (model.IsFlattened)
                        {
                            continue;
                        }
                        ProcessModel(model);
                    }
                }
                return true;
            }

            private void ProcessModel(LDrawModel model)
            {
                // Flattening happens before mesh generation is queued, and both run while the
                // caller holds the model lock.
                _flattener.FlattenModel(model);
                _meshGenerator.Add(model);
            }
        }
    }
}
