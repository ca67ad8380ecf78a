/*
 * Holds the display data for one part entry in a color guide: part name, color code, whether it
 * belongs to the current page, and item, texture and label sizes.
 */
using UnityEngine;
using UnityEngine.UI;

public class ColorGuidePartInfo {

	public string partName = "";
	/// <summary>
	/// -1 is the default when no color has been given.
	/// </summary>
	public int colorCode = -1;
	public bool isForCurrentPage = false;
	public Vector2 itemSize = new Vector2(0,0);
	public Vector2 textureSize = new Vector2(0, 0);
	public Vector2 labelSize = new Vector2(0, 0);

	public ColorGuidePartInfo(string partName, int colorCode, bool isForCurrentPage, Vector2 itemSize, Vector2 textureSize, Vector2 labelSize) {
		this.partName = partName;
		this.colorCode = colorCode;
		this.isForCurrentPage = isForCurrentPage;
		this.itemSize = itemSize;
		this.textureSize = textureSize;
		this.labelSize = labelSize;
	}
}
