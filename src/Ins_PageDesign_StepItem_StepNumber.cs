/*
 * Depth setter for a step's number: writing Depth stores StepNumberDepth in the parent step item's
 * cached data.
 */
using Script.InstructionMaker;
using UnityEngine;

public class Ins_PageDesign_StepItem_StepNumber : MonoBehaviour, IDepthSetter
{
    [SerializeField] 
    Ins_PageDesign_StepItem _parentStepItem;
    public int Depth {
        set
        {
            _parentStepItem.StepItemMeta.CachedStepItemData.StepNumberDepth = value;
        }
    }
}
