/*
 * Describes a mosaic part type by footprint, metadata and int-keyed prices, and reports how many
 * cells it covers.
 */
using System.Collections.Generic;
using Studio.DataModel.BackendData;

internal class MosaicBrickInfo {
	public string partName { get; set; }
	public int SizeX { get; set; }
	public int SizeY { get; set; }
	public bool IsCorner { get; set; }

	public MosaicBrickInfo( string name, int sizeX, int sizeY, bool isCorner = false ) {
		this.partName = name;
		this.SizeX = sizeX;
		this.SizeY = sizeY;
		IsCorner = isCorner;
	}

	public BrickMetaInfo MetaInfo { get; set; }
	public Dictionary<int, double> UnitPrice { get; set; }

	public int Size {
		get {
			// Corner parts cover three quarters of their box: 2x2 gives 4*3/4 = 3, and integer
			// division makes 1x1 give 0.
			return IsCorner ? ( SizeX * SizeY * 3 / 4 ) : SizeX * SizeY;
		}
	}
}
