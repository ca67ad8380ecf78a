/*
 * Zenject placeholder factory that takes a GameObject and yields a size guide item.
 */
using UnityEngine;
using Zenject;

public class Ins_PageDesign_SizeGuideItem_Factory : PlaceholderFactory<GameObject, Ins_PageDesign_SizeGuideItem>
{
}
