// Stand-in for the NGUI asset's UIWidgetContainer, written from the program's calls: the base of interactive
// NGUI components.
using UnityEngine;

public abstract class UIWidgetContainer : MonoBehaviour
{
}
