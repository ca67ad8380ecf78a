/*
 * Value type describing what the pointer is over: either a selectable or an LDraw part, plus the
 * world-space hit position. Each constructor leaves the members of the other kind null.
 */
using Studio.DataModel.Model;

using UnityEngine;


namespace Script.Supports
{
  public struct PointingBrickInfo
  {
    public LDrawPart PointingBrick { get; }
    public LDrawPart PointingBrickInSubModel { get; }

    public LDrawPart PointingBrickInFlexibleBrick { get; }

    public ISelectable PointingSelectable { get; }

    public Vector3 HitPosInWorld { get; }

    /// <summary>
    /// The hit position defaults to the zero vector when omitted.
    /// </summary>
    public PointingBrickInfo(ISelectable pointingSelectable, Vector3 hitPosInWorld = new Vector3())
    {
      PointingBrick = null;
      PointingBrickInSubModel = null;
      PointingBrickInFlexibleBrick = null;
      PointingSelectable = pointingSelectable;
      HitPosInWorld = hitPosInWorld;
    }

    /// <summary>
    /// The sub-model and flexible-brick parts are optional and stay null unless given.
    /// </summary>
    public PointingBrickInfo(LDrawPart pointingBrick,
      LDrawPart pointingBrickInSubModel = null,
      LDrawPart pointingBrickInFlexibleBrick = null,
      Vector3 hitPosInWorld = new Vector3())
    {
      PointingBrick = pointingBrick;
      PointingBrickInSubModel = pointingBrickInSubModel;
      PointingBrickInFlexibleBrick = pointingBrickInFlexibleBrick;
      PointingSelectable = null;
      HitPosInWorld = hitPosInWorld;
    }
  }
}
