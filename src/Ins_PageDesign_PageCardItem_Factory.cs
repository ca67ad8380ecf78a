/*
 * Zenject factory that creates a page card item from a GameObject argument.
 */
using System;
using UnityEngine;
using Zenject;
using Object = UnityEngine.Object;

public class Ins_PageDesign_PageCardItem_Factory : PlaceholderFactory<UnityEngine.GameObject, Ins_PageDesign_PageCardItem>
{}
