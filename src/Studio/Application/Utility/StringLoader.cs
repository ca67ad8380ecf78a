/*
 * Loads text files in the background. Producers queue paths with readAllLines, and a thread
 * sitting in doWork reads each file through FileSystemService and passes the text to the single
 * callback given at construction. Requests live in a stack guarded by syncRoot, so the most
 * recently queued path is read first. The callback runs on whichever thread executes doWork, and
 * terminate ends that loop.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Studio.Application.Services;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Unity.Profiling;
using Studio.Application.Profiling;

namespace Studio.Application.Utility
{
    public class StringLoader<T>
    {
        private static readonly ProfilerMarker s_DoWorkMarker = new ProfilerMarker("StringLoader.DoWork");
        private static readonly ProfilerMarker s_CallbackMarker = new ProfilerMarker("Invoke Callback");

        private FileSystemService _fileSystemService;

        /// <summary>
        /// Receives the caller's data back together with the file text, or with null when reading
        /// or the first callback call threw.
        /// </summary>
        public delegate void LoadedCallback(in T request, string data);

        private struct PendingRequest
        {
            public string FilePath;
            public T Data;
        }

        /// <summary>
        /// LIFO order: with requests A then B queued, B is read first.
        /// </summary>
        private Stack<PendingRequest> _requests = new();
        private object syncRoot = new();

        private bool isTerminate;

        private LoadedCallback _callback;

        public StringLoader(LoadedCallback callback)
        {
            _callback = callback;
            _fileSystemService = FileSystemService.Instance;
        }

        public void terminate()
        {
            // The loop checks this flag only between requests, so a read in progress still
            // finishes and still invokes the callback; requests left on the stack are not
            // processed.
            isTerminate = true;
        }

        public void readAllLines(string path, in T data)
        {
            lock (syncRoot)
            {
                _requests.Push(new PendingRequest() {FilePath = path, Data = data});
            }
        }

        public void doWork()
        {
            using (s_DoWorkMarker.Auto())
            {
                while (!isTerminate)
                {
                    if (_requests.Count != 0)
                    {
                        PendingRequest request;

                        lock (syncRoot)
                        {
                            request = _requests.Pop();
                        }

                        try
                        {
                            string content;

                            using (SharedProfilerMarkers.FileIOMarker.Auto())
                            {
                                content = _fileSystemService.ReadAllText(request.FilePath);
                            }

                            using (s_CallbackMarker.Auto())
                            {
                                // Runs on the thread executing doWork, not on the thread that
                                // queued the request.
                                _callback.Invoke(request.Data, content);
                            }
                        }
                        catch (Exception e)
                        {
                            // This catch also covers exceptions thrown by the callback itself, in
                            // which case the same request's callback fires a second time, now with
                            // null content.
                            Debug.LogException(e);

                            using (s_CallbackMarker.Auto())
                            {
                                _callback.Invoke(request.Data, null);
                            }
                        }
                    }
                    else
                    {
                        // Idle polling interval: a newly queued request waits up to about 10 ms
                        // before it is picked up.
                        Thread.Sleep(10);
                    }
                }
            }
        }
    }
}
