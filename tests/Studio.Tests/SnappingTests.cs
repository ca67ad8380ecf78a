// Pending: moves to tests/Studio.Tests/ once LDrawPart, BrickConnectivityService and
// GlobalConnectivityManager compile in Studio.csproj (they are left out while LDrawPart is).
using System.Collections.Generic;
using Studio.Application.Services;
using Studio.Connectivity;
using UnityEngine;
using Xunit;

public class SnappingTests
{
    /// <summary>
    /// Builds a part at the given position whose matrix item is either its one stud or its one
    /// anti-stud, with the other list left empty and no other connectivity; the grid's parent is
    /// set to the new part.
    /// </summary>
    private static LDrawPart PartWith(Vector3 position, IMatrixConnectivity grid, MatrixItem item, bool isStud)
    {
        var part = new LDrawPart();
        part.TransformMatrix = Matrix4x4.TRS(position, Quaternion.identity, Vector3.one);
        ((IConnectivity)grid).ParentTransformable = part;
        part.CachedConnectivityList = new List<IConnectivity>();
        part.CachedStudMatrixItemList = isStud ? new List<MatrixItem> { item } : new List<MatrixItem>();
        part.CachedAntiStudMatrixItemList = isStud ? new List<MatrixItem>() : new List<MatrixItem> { item };
        return part;
    }

    /// <summary>
    /// The manager holds one stud part at the origin; the moving part at (3, 5, 2) is not yet added
    /// to it.
    /// </summary>
    private static (GlobalConnectivityManager, LDrawPart) PlacedStudAndMovingPart(out LDrawPart moving, bool movingHasAntiStud)
    {
        var manager = new GlobalConnectivityManager(new BrickConnectivityService(null, null));
        var stud = new Stud();
        var placed = PartWith(Vector3.zero, stud, new MatrixItem(stud) { Altitude = -2, OccupiedArea = 4 }, true);
        manager.addPart(placed);

        // A hole when the moving part should carry an anti-stud, else a second stud.
        IMatrixConnectivity grid = movingHasAntiStud ? new Hole() : new Stud();
        var item = new MatrixItem((IConnectivity)grid) { Altitude = 10, OccupiedArea = 4 };
        // The flag is inverted because PartWith's last argument means "is a stud".
        moving = PartWith(new Vector3(3, 5, 2), grid, item, movingHasAntiStud == false);
        return (manager, placed);
    }

    [Fact]
    public void DraggedAntiStudSnapsOntoThePlacedStud()
    {
        var (manager, _) = PlacedStudAndMovingPart(out var moving, true);

        // The drag point equals the moving part's position, so snapping must bring its origin back
        // to the stud at zero.
        bool snapped = manager.getTransformToSnapIn(out var transform, null, false, new Vector3(3, 5, 2), Vector3.zero, moving, true);

        Assert.True(snapped);
        Assert.Equal(Vector3.zero, transform.MultiplyPoint3x4(Vector3.zero));
    }

    [Fact]
    public void PartPlacedOnAStudIsConnectedToIt()
    {
        var (manager, placed) = PlacedStudAndMovingPart(out var moving, true);
        // Identity puts the hole exactly on the placed stud before the part is added.
        moving.TransformMatrix = Matrix4x4.identity;

        manager.addPart(moving);

        // The queried part comes first in its own connected set.
        Assert.Equal(new[] { placed, moving }, manager.getConnectedParts(placed));
    }

    [Fact]
    public void StudDoesNotSnapOntoAStud()
    {
        var (manager, _) = PlacedStudAndMovingPart(out var moving, false);

        Assert.False(manager.getTransformToSnapIn(out _, null, false, new Vector3(3, 5, 2), Vector3.zero, moving, true));
    }
}
