/*
 * Empty MonoBehaviour with no fields or methods, attachable as a component.
 */
using UnityEngine;

public class ActivityTrackingScript_BuildingPalette_ReplaceTabButton : MonoBehaviour
{
}
