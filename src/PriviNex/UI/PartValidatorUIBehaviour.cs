/*
 * Controls a modal that lists part summary rows. Init caches the content root's RectTransform
 * once. Closing without fixing hides the modal and destroys every tracked row.
 */
using System.Collections.Generic;
using PriviNex.PartUtils;
using UnityEngine;

namespace PriviNex.UI
{
	public class PartValidatorUIBehaviour : MonoBehaviour
	{
		[SerializeField] private PartValidator partValidator;
		[SerializeField] private GameObject partSummaryUI;
		[SerializeField] private GameObject contentRoot;
		[SerializeField] private ThumbnailBuilderBehaviour thumbnailBuilderBehaviour;
		[SerializeField] private GameObject modalRoot;
		
		private readonly List<GameObject> _partSummaryUIList = new List<GameObject>();
		private RectTransform _contentRootRect;
		private bool _initialized;

		public void Init()
		{
			// The guard makes repeated Init calls harmless.
			if (_initialized)
				return;
			_contentRootRect = contentRoot.GetComponent<RectTransform>();
			_initialized = true;
		}

		private void Clear()
		{
			foreach (var summaryUI in _partSummaryUIList)
			{
				// Destroy only takes effect later in the frame, so deactivating first hides the
				// row at once.
				summaryUI.SetActive(false);
				Destroy(summaryUI);
			}
			// Emptying the list keeps a later Clear from touching rows that are already destroyed.
			_partSummaryUIList.Clear();
		}

		public void CloseWithoutFixing()
		{
			modalRoot.SetActive(false);
			Clear();
		}

		public void CloseAndFix()
		{
		}
	}
}
