using UnityEngine;

/// <summary>
/// Building Palette上部のフィルタリング機能.
/// </summary>
public class BuildingPalette_Filter : MonoBehaviour
{
}
