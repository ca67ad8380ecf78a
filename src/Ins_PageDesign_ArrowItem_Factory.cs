/*
 * Zenject placeholder factory that creates an Ins_PageDesign_ArrowItem from a GameObject argument.
 */
using UnityEngine;
using Zenject;

public class Ins_PageDesign_ArrowItem_Factory : PlaceholderFactory<GameObject, Ins_PageDesign_ArrowItem>
{
}
