/*
 * Zenject placeholder factory that builds a reference image item under a given Transform.
 */
using UnityEngine;
using Zenject;

namespace Script.UI_Script.RightPanel.StepList
{
    public class StepList_ReferenceImageItem_Factory : PlaceholderFactory<Transform, StepList_ReferenceImageItem>
    {
    }
}
