/*
 * Zenject factory that creates an Ins_PageDesign_TextItem from a GameObject argument.
 */
using Zenject;

public class Ins_PageDesign_TextItem_Factory : PlaceholderFactory<UnityEngine.GameObject, Ins_PageDesign_TextItem>
{
}
