/*
 * Queues models for mesh generation and drains at most 100 of them per Tick, requesting each
 * model's mesh set from the mesh service and discarding the result. Add is guarded by a static
 * lock, so it can be called off the tick thread.
 */
using Services.LDraw;
using System.Collections.Generic;

using Zenject;


namespace Script.Supports
{
  public class MeshGenerationQueueService : IMeshGenerationQueueService, ITickable
  {
    /// <summary>
    /// Static, so it is shared by every instance of the service.
    /// </summary>
    static readonly object s_LockRoot = new object();

    const int k_MaxModelsPerTick = 100;
    readonly Queue<LDrawModel> _waitingQueue;
    readonly ILDrawModelMeshService _meshService;

    public MeshGenerationQueueService(ILDrawModelMeshService meshService)
    {
      _meshService = meshService;

      _waitingQueue = new Queue<LDrawModel>();
    }

    public void Add(LDrawModel model)
    {
      lock(s_LockRoot)
      {
        _waitingQueue.Enqueue(model);
      }

    }

    public void Tick()
    {
      for (var i = 0; i < k_MaxModelsPerTick; i++)
      {
        LDrawModel model;

        lock(s_LockRoot)
        {
          if (_waitingQueue.TryDequeue(out model) == false)
            break;
        }

        // Serializes the request with any other code that locks the same model instance.
        lock(model)
        {
          _ = _meshService.GetMeshSetForModel(model);
        }
      }   
    }
  }
}
