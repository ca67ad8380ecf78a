/*
 * Zenject placeholder factory that builds a BrickTexture_Recent from a prefab GameObject.
 */
using UnityEngine;
using Zenject;

namespace Script.UI_Script.RecentWidget
{
    public class BrickTexture_Recent_Factory : PlaceholderFactory<GameObject, BrickTexture_Recent>
    {
    }
}
