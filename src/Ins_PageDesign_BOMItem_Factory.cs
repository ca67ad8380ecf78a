/*
 * Zenject factory that takes a GameObject and returns an Ins_PageDesign_BOMItem.
 */
using Script.InstructionMaker;
using UnityEngine;
using Zenject;

public class Ins_PageDesign_BOMItem_Factory : PlaceholderFactory<GameObject, Ins_PageDesign_BOMItem>
{
}
