/*
 * Tracks which collapsible items are expanded, with a nested set per item, so expansion state
 * forms a tree.
 */
using System.Collections.Generic;

public class CollapsingInfoSet
{
    public HashSet<ICollapsable> ExpandingSet = new HashSet<ICollapsable>();
    public Dictionary<ICollapsable, CollapsingInfoSet> nextInfoSet = new Dictionary<ICollapsable, CollapsingInfoSet>();

    public void clear()
    {
        ExpandingSet.Clear();
        nextInfoSet.Clear();
    }
}
