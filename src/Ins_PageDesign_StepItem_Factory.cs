/*
 * Zenject factory that creates step items from a prefab GameObject.
 */
using UnityEngine;
using Zenject;

public class Ins_PageDesign_StepItem_Factory : PlaceholderFactory<GameObject, Ins_PageDesign_StepItem>
{
}
