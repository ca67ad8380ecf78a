/*
 * Shows a part as a rendered thumbnail, or a placeholder image while no part is set. Build stores
 * the shared builder and gives this instance its own copy of the render texture. Once the part's
 * model is fully loaded, Update draws the part once and queues it with the builder, which renders
 * into that texture.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PriviNex.UI
{
	public class PartThumbnailBehaviour : MonoBehaviour
	{

		[SerializeField] private RawImage thumbnailImage;
		[SerializeField] private Image unknownImage;
		
		public float rotationX;
		public float rotationY;
		public float rotationZ;

		private DrawableElement _drawableElement;
		private ThumbnailBuilderBehaviour _thumbnailBuilder;
		/// <summary>
		/// Set after the first successful queue so Update never draws or queues the same thumbnail
		/// twice.
		/// </summary>
		private bool _handled;

		private LDrawPart _part;
		public LDrawPart Part 
		{
			get { return _part; }
			set 
			{
				_part = value; 
				if (_part == null)
				{
					unknownImage.gameObject.SetActive(true);
					thumbnailImage.gameObject.SetActive(false);
					return;
				}
				unknownImage.gameObject.SetActive(false);
				thumbnailImage.gameObject.SetActive(true);
				// The drawable child is only looked up when a non-null part is assigned; Draw,
				// PartGameObject, Update and Build all rely on it.
				_drawableElement = gameObject.GetComponentInChildren<DrawableElement>();
			}
		}

		public GameObject PartGameObject
		{
			get { return _drawableElement.gameObject; }
		}

		public void Draw()
		{
			_drawableElement.Draw (_part, 15, true, false, false, true);
		}

		private void Update()
		{
			if (_handled)
				return;
			if (_part == null)
				return;
			if (_part.Model == null)
				return;
			if (!_part.Model.IsFullyLoaded)
				return;
			
			_part.useLOD1 = true;

			_drawableElement.gameObject.name = _part.PartName;
			_drawableElement.Draw (_part, 15, true, false, false, true);
			_thumbnailBuilder.BuildThumbnail(this, thumbnailImage.texture as RenderTexture);
			_handled = true;
		}

		public void UpdatePartTransform()
		{
			// The rightmost quaternion acts first, so the part turns about Y, then X, then Z.
			_drawableElement.gameObject.transform.localRotation = Quaternion.Euler(0, 0, rotationZ) * Quaternion.Euler(rotationX, 0, 0) * Quaternion.Euler(0, rotationY, 0);
		}

		public void Build(ThumbnailBuilderBehaviour thumbnailBuilder)
		{
			_thumbnailBuilder = thumbnailBuilder;
			// If Part has not been set yet, there is no drawable and the texture is not copied, so
			// Part should be assigned before Build.
			if (_drawableElement == null)
				return;
			// Instantiate copies the texture, so each thumbnail renders into its own target
			// instead of the shared asset.
			thumbnailImage.texture = Instantiate(thumbnailImage.texture);
		}
	}
}
