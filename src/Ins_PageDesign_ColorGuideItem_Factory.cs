/*
 * Zenject factory that builds an Ins_PageDesign_ColorGuideItem from a GameObject.
 */
using UnityEngine;
using Zenject;

public class Ins_PageDesign_ColorGuideItem_Factory : PlaceholderFactory<GameObject, Ins_PageDesign_ColorGuideItem>
{
}
