/*
 * Part item exposing PartItemData and a Selected event. The delegate below loads a part's
 * thumbnail texture asynchronously, optionally at a given size, with cancellation.
 */
using System;

using Cysharp.Threading.Tasks;

using Studio.UI;
using Studio.View.Data;

using UnityEngine;

namespace Studio.View.SubComponents.LEGOSetImporter
{
  public interface IPartItemViewComponent : IToolkitViewComponent
  {
    PartItemData Data { get; }
    
    event Action Selected;
  }
  
  public delegate UniTask<Texture2D> PartThumbnailLoader(PartItemData partData, Vector2Int? desiredSize, System.Threading.CancellationToken cancellationToken);
}
