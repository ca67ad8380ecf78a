/*
 * Zenject factory that creates part items from a given prefab GameObject.
 */
using UnityEngine;
using Zenject;

public class Ins_PageDesign_StepItem_PartItem_Factory : PlaceholderFactory<GameObject, Ins_PageDesign_StepItem_PartItem>
{
}
