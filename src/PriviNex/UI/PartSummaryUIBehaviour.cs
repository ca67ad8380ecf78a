/*
 * Holds text and thumbnail slots for a source part and a destination part. Its only active step
 * hands one shared thumbnail builder to both thumbnails so each can queue its render.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PriviNex.UI
{
	public class PartSummaryUIBehaviour : MonoBehaviour
	{
		[SerializeField] private Text    sourceName;
		[SerializeField] private Text    sourceDescription;
		[SerializeField] private PartThumbnailBehaviour   sourceThumbnail;
		[SerializeField] private Text    dstName;
		[SerializeField] private Text    dstDescription;
		[SerializeField] private PartThumbnailBehaviour   dstThumbnail;

		/// <summary>
		/// Both thumbnails get the same builder, which renders one queued item at a time.
		/// </summary>
		public void BuildThumbnails(ThumbnailBuilderBehaviour thumbnailBuilder)
		{
			sourceThumbnail.Build(thumbnailBuilder);
			dstThumbnail.Build(thumbnailBuilder);
		}

		private void UpdateUI()
		{
			
		}
	}
}
