/*
 * Keeps a list of registered DepthController objects and gives them evenly spaced depths in list
 * order. Each recalculation sorts the list by each controller's current Depth and then hands it
 * the depth index*10. A command first moves one controller's Depth relative to that spacing, then
 * re-sorts with saving switched on. Registering adds a controller once and re-sorts without
 * saving. Unregistering only removes the controller and leaves the other depths as they are.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base on DepthController to create a tree-stryct structure with depth control
/// The DepthController you selected will response to the related operation and sort each depth in the hierarchy order eventually.
/// </summary>
public class DepthControlRoot : MonoBehaviour
{
    public List<DepthController> m_componenetList = new List<DepthController>();

    public void HandleDepthControlCmd(string cmd, DepthController depthController)
    {
        switch(cmd)
        {
            case "Bring Forward" :
                // Normalized depths are 10 apart, so +11 passes exactly one neighbour: with depths
                // 0, 10 and 20, the item at 0 becomes 11 and sorts between 10 and 20, which swaps
                // it with the next item once indices are reassigned.
                depthController.Depth += 11;
                break;
            case "Bring to Front" :
                // After recalculation the highest depth is (Count-1)*10, so Count*10 sorts above
                // all of them. With 3 items it becomes 30, which sorts last and is then normalized
                // to 20.
                depthController.Depth = m_componenetList.Count * 10;
                break;
            case "Send Backward" :
                // This mirrors Bring Forward: -11 passes exactly one lower neighbour before the
                // re-sort.
                depthController.Depth -= 11;
                break;
            case "Send to Back" :
                // Recalculated depths are never negative, so -1000 sorts this item ahead of every
                // normalized one. Any unknown command string changes nothing but still re-sorts
                // and saves.
                depthController.Depth = -1000;
                break;
        }

        RecalculateDepth(true);
    }

    public void RegisterComponent(DepthController depthController)
    {
        if( !m_componenetList.Contains(depthController) )
        {
            m_componenetList.Add(depthController);
        }

        // Sorting without saving only repaints widgets. It leaves each controller's stored Depth
        // unchanged.
        RecalculateDepth();
    }

    public void UnRegisterComponent(DepthController depthController)
    {
        if( m_componenetList.Contains(depthController) )
        {
            m_componenetList.Remove(depthController);
        }
    }

    public void RecalculateDepth(bool save = false)
    {
        // The sort orders by ascending Depth. List.Sort is not stable, so controllers with equal
        // Depth may end up in either order.
        m_componenetList.Sort((DepthController x, DepthController y) => {return x.Depth - y.Depth;});

        for(int i = 0; i < m_componenetList.Count; ++i)
        {
            // The position in the sorted list becomes the depth: three controllers get 0, 10 and
            // 20. Only command handling passes save=true.
            m_componenetList[i].UpdateDepth(i * 10, save);
        }
    }
}
