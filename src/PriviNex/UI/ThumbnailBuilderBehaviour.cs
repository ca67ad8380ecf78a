/*
 * Renders queued part thumbnails one at a time with a single camera, moving through three states
 * over successive frames. In Idle it dequeues an item, points the camera at that item's render
 * texture, moves the part under this object and frames it from its bounds. The next frame,
 * Capture, leaves the camera rendering. The frame after that, Finish, turns the camera off and
 * destroys the part object. An empty queue clears the camera's target texture.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PriviNex.UI
{
    public class ThumbnailBuilderBehaviour : MonoBehaviour
	{

		[SerializeField] private Camera targetCamera;
	    
		private readonly Queue<ThumbnailQueueItem> _queue = new Queue<ThumbnailQueueItem>();
		/// <summary>
		/// Advances one step per Update: Idle, then Capture, then Finish, then back to Idle.
		/// </summary>
		private CaptureState _captureState = CaptureState.Idle;
		private ThumbnailQueueItem _currItem;

		private void Start()
		{
			targetCamera.gameObject.SetActive(false);
		}

	    public void BuildThumbnail(PartThumbnailBehaviour partThumbnailBehaviour, RenderTexture targetTexture)
		{
			var item = new ThumbnailQueueItem();
			// The part stays hidden until its turn in the queue comes.
			partThumbnailBehaviour.PartGameObject.gameObject.SetActive(false);
			item.PartThumbnailBehaviour = partThumbnailBehaviour;
			item.TargetRenderTexture = targetTexture;
			_queue.Enqueue (item);
			targetCamera.gameObject.SetActive(true);
		}

		public void Update()
		{
			if (_captureState == CaptureState.Idle)
			{
				if (_queue.Count == 0)
				{
					targetCamera.targetTexture = null;
					return;
				}

				targetCamera.gameObject.SetActive(true);
				_currItem = _queue.Dequeue ();

				targetCamera.targetTexture = _currItem.TargetRenderTexture;

				_currItem.PartThumbnailBehaviour.PartGameObject.SetActive(true);
				// Passing false keeps the part's local transform, so it sits relative to this
				// builder.
				_currItem.PartThumbnailBehaviour.PartGameObject.transform.SetParent(gameObject.transform, false);

				var firstRenderer =  _currItem.PartThumbnailBehaviour.PartGameObject.GetComponentInChildren<MeshRenderer>();
				var meshRenderers = _currItem.PartThumbnailBehaviour.PartGameObject.GetComponentsInChildren<MeshRenderer>();

				var maxDistanceFromCenter = 0f;
				// If the first renderer has zero-size bounds, all renderers are scanned and the
				// one with the largest extents is used for framing.
				if (firstRenderer != null && firstRenderer.bounds.extents.magnitude == 0f)
				{
					foreach (MeshRenderer child in meshRenderers)
					{
						if (child.bounds.extents.magnitude > maxDistanceFromCenter)
						{
							firstRenderer = child;
							maxDistanceFromCenter = child.bounds.extents.magnitude;
						}
					}
				}

                // With no renderer, the method returns still Idle, so the next frame moves on to
                // the following item.
                if (firstRenderer == null)
                    return;

                if (targetCamera.orthographic)
				{

					var bounds = firstRenderer.bounds;
					var maxThingLength = bounds.extents.magnitude;

                    // Vector3.back is (0,0,-1), so the camera sits along +Z from the centre. For
                    // example, centre (0,0,0) and extents length 2 give position (0,0,2) and
                    // orthographic size 2.
                    targetCamera.transform.position = bounds.center - Vector3.back * maxThingLength;
					targetCamera.orthographicSize = maxThingLength;
					_currItem.PartThumbnailBehaviour.UpdatePartTransform();
				}
				else
				{
					const float thumbnailBuffer = 1.1f;
					// The buffer of 1.1 pads the bounding sphere. For example, extents length 1
					// with a 60° field of view gives 1.1 / sin 30° = 2.2.
					var distance = firstRenderer.bounds.extents.magnitude * thumbnailBuffer / Mathf.Sin(targetCamera.fieldOfView * Mathf.Deg2Rad / 2);
					targetCamera.transform.position = firstRenderer.bounds.center - Vector3.back * distance;
				}


				// The camera renders into the target texture during the frames before Finish turns
				// it off.
				_captureState = CaptureState.Capture;
				
			}
			else if (_captureState == CaptureState.Capture)
			{
				_captureState = CaptureState.Finish;


			}
			else if (_captureState == CaptureState.Finish)
			{
				_captureState = CaptureState.Idle;
				targetCamera.gameObject.SetActive(false);

				if (_currItem != null)
				{
					// The part is hidden before Destroy, which only takes effect later in the
					// frame.
					_currItem.PartThumbnailBehaviour.PartGameObject.gameObject.SetActive(false);
                    Destroy(_currItem.PartThumbnailBehaviour.PartGameObject.gameObject);
                }
			}
		}
	}

	/// <summary>
	/// Pairs a thumbnail with the render texture its camera pass should fill.
	/// </summary>
	class ThumbnailQueueItem 
	{
		public RenderTexture TargetRenderTexture;
		public PartThumbnailBehaviour PartThumbnailBehaviour;
	}
}
