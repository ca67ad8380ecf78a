using UnityEngine;

/// <summary>
/// Marker attribute with no data of its own; any use depends on code that looks for it.
/// </summary>
public class LayerAttribute : PropertyAttribute
{
    // nothing, this is just a marker
}
