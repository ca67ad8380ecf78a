/*
 * Plain record that links a model to its parent model info, the step containing it, and its
 * nesting depth.
 */
using UnityEngine;

public class SubModelInfo
{
    public SubModelInfo parentModelInfo;
    public LDrawStep parentStep;
    public LDrawModel model;
    public int depth;

    public SubModelInfo(SubModelInfo parentModelInfo, LDrawStep parentStep, LDrawModel model, int depth)
    {
        this.parentModelInfo = parentModelInfo;
        this.parentStep = parentStep;
        this.model = model;
        this.depth = depth;
    }

}
