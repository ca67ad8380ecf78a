/*
 * Zenject factory that takes a GameObject and returns an Ins_PageDesign_CalloutArrowItem.
 */
using UnityEngine;

using Zenject;

public class Ins_PageDesign_CalloutArrowItem_Factory : PlaceholderFactory<GameObject, Ins_PageDesign_CalloutArrowItem> { }
