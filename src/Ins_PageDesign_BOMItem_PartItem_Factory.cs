using UnityEngine;
using Zenject;

#region Ins_PageDesign_BOMItem_PartItem部分

/// <summary>
/// 用于绑定Ins_PageDesign_BOMItem_PartItem
/// </summary>
public class Ins_PageDesign_BOMItem_PartItem_Factory : PlaceholderFactory<GameObject, Ins_PageDesign_BOMItem_PartItem>
{
}
#endregion
