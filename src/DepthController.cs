/*
 * A component that places the UI widgets under its GameObject in a depth band chosen by the
 * nearest ancestor DepthControlRoot. On Start it finds that root by walking up the parents and
 * registers itself, and it unregisters on destroy. The root calls UpdateDepth with a normalized
 * depth. On the first such call, the method gathers the widgets of the whole subtree breadth-first
 * and caches them, then rewrites each widget's depth into a 50-wide band for that depth. With save
 * set, the depth is also stored in Depth and passed to an IDepthSetter on the same object.
 * Commands are passed on to the root, which re-sorts every registered controller.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Script.InstructionMaker;
/// <summary>
/// Base on DepthControlRoot to create a tree-stryct structure with depth control
/// The DepthController you selected will response to the related operation and sort each depth in the hierarchy order eventually.
/// </summary>
public class DepthController : MonoBehaviour
{
    /// <summary>
    /// This offset is added to every rewritten widget depth, so controller depth 0 starts at widget
    /// depth 200.
    /// </summary>
    private const int k_StartIndexForComponent = 200;
    /// <summary>
    /// This is the width of each controller's band of widget depths. A widget keeps its depth
    /// modulo this value as its sub-layer within the band.
    /// </summary>
    private const int k_MaximumNumberOfSubLayersForComponent = 50;
    /// <summary>
    /// Widgets at or above this depth when the subtree is scanned are left out of the cached set,
    /// so their depth is never rewritten.
    /// </summary>
    private const int k_StartIndexForOverlayComponent = 100000;

    [UnityEngine.Serialization.FormerlySerializedAs("m_depth")]
    public int Depth;
    /// <summary>
    /// The last depth passed to UpdateDepth. Refresh reapplies it after rescanning.
    /// </summary>
    private int _cachedDepth;
    /// <summary>
    /// Null until the first UpdateDepth call and again after Refresh. Null forces a new subtree
    /// scan.
    /// </summary>
    private HashSet<UIWidget> _uiWidgetSet;

    [UnityEngine.Serialization.FormerlySerializedAs("m_root")]
    public DepthControlRoot DepthControlRoot;

    /// <summary>
    /// Search DepthControlRoot
    /// </summary>
    void Start()
    {
        if( DepthControlRoot == null )
        {
            // The search starts at the parent, so a DepthControlRoot on this same GameObject is
            // not found. The loop ends at the first ancestor that has one.
            for(Transform trans = this.transform.parent; trans != null; trans = trans.parent)
            {
                DepthControlRoot = trans.GetComponent<DepthControlRoot>();
                if( DepthControlRoot != null )
                {
                    break;
                }
            }
        }

        if( DepthControlRoot != null )
        {
            DepthControlRoot.RegisterComponent(this);
        }
    }

    void OnDestroy()
    {
        if (DepthControlRoot != null)
        {
            DepthControlRoot.UnRegisterComponent(this);
        }
    }
    
    public void RecalculateDepth()
    {
        // This repeats the lookup from Start, so a controller whose root is not yet set can still
        // find it here. With no root found, the call does nothing.
        if( DepthControlRoot == null )
        {
            for(Transform trans = this.transform.parent; trans != null; trans = trans.parent)
            {
                DepthControlRoot = trans.GetComponent<DepthControlRoot>();
                if( DepthControlRoot != null )
                {
                    break;
                }
            }
        }
        
        if( DepthControlRoot != null )
        {
            DepthControlRoot.RecalculateDepth();
        }
    }

    public void Refresh()
    {
        // Clearing the cache makes UpdateDepth scan the subtree again, so widgets added or removed
        // since the last scan are picked up. The last depth is then reapplied without saving.
        _uiWidgetSet = null;
        UpdateDepth(_cachedDepth);
    }

    public void UpdateDepth(int depth, bool save = false)
    {
        _cachedDepth = depth;

        if( _uiWidgetSet == null )
        {
            _uiWidgetSet = new HashSet<UIWidget>();

            // The breadth-first walk covers this transform and every descendant, including those
            // that sit under other DepthController objects deeper in the hierarchy.
            var uiWidgetQueue = new Queue<Transform>();
            uiWidgetQueue.Enqueue(transform);
            while(uiWidgetQueue.Count != 0)
            {
                Transform current = uiWidgetQueue.Dequeue();

                UIWidget uiWidget = current.GetComponent<UIWidget>();
                if(uiWidget != null)
                {
                    if (uiWidget.depth < k_StartIndexForOverlayComponent)
                    {
                        _uiWidgetSet.Add(uiWidget);
                    }
                }
                
                for(int i = 0; i < current.childCount; ++i)
                {
                    uiWidgetQueue.Enqueue(current.GetChild(i));
                }
            }
        }

        foreach(UIWidget uiWidget in _uiWidgetSet)
        {
            // Because 200 and depth*50 are both multiples of 50, repeated calls keep each widget's
            // remainder. Example: depth 20 and widget depth 203 give 200 + 1000 + 3 = 1203, and
            // calling again with 20 still gives 1203.
            uiWidget.depth = k_StartIndexForComponent + depth * k_MaximumNumberOfSubLayersForComponent + (uiWidget.depth % k_MaximumNumberOfSubLayersForComponent);
                            // 200 + depth * 50 + (uiWidget.depth % 50);
        }

        if(save)
        {
            Depth = depth;
            // When save is true, this requires an IDepthSetter component on the same GameObject.
            GetComponent<IDepthSetter>().Depth = Depth;
        }
    }

   public void HandleDepthControlCmd(string cmd)
   { 
       // Without a root, the command is ignored.
       if( DepthControlRoot != null )
       {
           DepthControlRoot.HandleDepthControlCmd(cmd, this);
       }
   }
}
