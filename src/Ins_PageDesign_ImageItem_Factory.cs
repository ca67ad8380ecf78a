/*
 * Zenject placeholder factory that takes a GameObject and returns an Ins_PageDesign_ImageItem.
 */
using UnityEngine;
using Zenject;

public class Ins_PageDesign_ImageItem_Factory : PlaceholderFactory<GameObject, Ins_PageDesign_ImageItem>
{

}
