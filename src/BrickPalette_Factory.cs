/*
 * Creates BrickPalette objects through Zenject, supplying a root Bucket and initialization data
 * when each one is built.
 */
using Zenject;
using Script.Bucket;

public class BrickPalette_Factory : PlaceholderFactory<Bucket, BrickPaletteInitializationData, BrickPalette>
{
	public override BrickPalette Create(Bucket rootBucket, BrickPaletteInitializationData brickPaletteInitializationData)
	{
		// The base factory passes both arguments to the container as extra injected values.
		return base.Create(rootBucket, brickPaletteInitializationData);
	}
}
