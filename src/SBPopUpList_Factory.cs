/*
 * Zenject factory turning a prefab GameObject into an SBPopUpList instance.
 */
using UnityEngine;
using Zenject;

public class SBPopUpList_Factory : PlaceholderFactory<GameObject, SBPopUpList>
{
}
