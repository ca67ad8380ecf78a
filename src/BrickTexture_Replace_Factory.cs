/*
 * A Zenject placeholder factory whose Create takes a GameObject and returns a
 * BrickTexture_Replace, built the way the container binding specifies.
 */
using UnityEngine;
using Zenject;

public class BrickTexture_Replace_Factory : PlaceholderFactory<GameObject, BrickTexture_Replace>
{
}
