/*
 * Zenject factory type for creating ModelInfoWindow instances with their dependencies injected.
 */
using UnityEngine;
using Zenject;

public class ModelInfoWindow_Factory : PlaceholderFactory<ModelInfoWindow>
{
}
