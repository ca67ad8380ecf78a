/*
 * Defines the signal payload classes that announce changes to a loaded LDraw model: its parts,
 * primitives, steps, colour codes and bounds. Most of them derive from ItemsChangedBaseSignal<T>,
 * which holds the affected items as a read-only collection. The removal signals also carry the
 * LDrawStep the items were removed from.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Script.StudioZenject.Signals.Model
{
    /// <summary>
    /// Generic base for the collection-carrying signals; the constructor stores the caller's
    /// collection reference as given, so the payload reflects that collection rather than a
    /// snapshot of it.
    /// </summary>
    public class ItemsChangedBaseSignal<T>
    {
        public IReadOnlyCollection<T> Items { get; }

        public ItemsChangedBaseSignal(IReadOnlyCollection<T> items)
        {
            Items = items;
        }
    }

    public class LoadedModelColorsChangedSignal
    {
        /// <summary>
        /// Unlike the other payloads this property has a public setter and is a mutable List, so a
        /// receiver can replace or edit the colour codes.
        /// </summary>
        public List<int> Colors { get; set; }

        public LoadedModelColorsChangedSignal(List<int> colorCodes)
        {
            Colors = colorCodes;
        }
    }
    public class ModelBoundsUpdatedSignal
    {
        public Bounds Bounds { get; }

        public ModelBoundsUpdatedSignal(Bounds bounds)
        {
            Bounds = bounds;
        }
    }

    public class PartAddedSignal
    {
        public PartAddedSignal(LDrawPart part)
        {
            Part = part;
        }
        public LDrawPart Part { get; }

    }
    public class PartRemovedSignal
    {
        /// <summary>
        /// Pairs the removed part with the step it belonged to.
        /// </summary>
        public PartRemovedSignal(LDrawStep step, LDrawPart part)
        {
            Step = step;
                Part = part;
        }

        public LDrawStep Step { get; }
        public LDrawPart Part { get; }

    }
    public class PartsModelChangedSignal: ItemsChangedBaseSignal<LDrawPart>
    {
        public PartsModelChangedSignal(IReadOnlyCollection<LDrawPart> items): base(items) { }

    }

    public class PrimitivesAddedSignal : ItemsChangedBaseSignal<LDrawPrimitive>
    {
        public PrimitivesAddedSignal(IReadOnlyCollection<LDrawPrimitive> primitives): base(primitives) { }
    }

    public class PrimitivesColorChangedSignal : ItemsChangedBaseSignal<LDrawPrimitive>
    {
        public PrimitivesColorChangedSignal(IReadOnlyCollection<LDrawPrimitive> primitives): base(primitives) { }
    }

    public class PrimitivesRemovedSignal: ItemsChangedBaseSignal<LDrawPrimitive>
    {
        /// <summary>
        /// The step the primitives were removed from; the primitives themselves come through the
        /// inherited Items.
        /// </summary>
        public LDrawStep Step { get; }

        public PrimitivesRemovedSignal(LDrawStep step, IReadOnlyCollection<LDrawPrimitive> primitives) : base(primitives)
        {
            Step = step;
        }
    }

    public class PrimitivesTransformChangedSignal : ItemsChangedBaseSignal<LDrawPrimitive>
    {
        public PrimitivesTransformChangedSignal(IReadOnlyCollection< LDrawPrimitive> primitives): base(primitives) { }
    }

    public class PrimitivesVisibilityChangedSignal: ItemsChangedBaseSignal<LDrawPrimitive>
    {
        public PrimitivesVisibilityChangedSignal(IReadOnlyCollection<LDrawPrimitive> primitives): base(primitives) { }
    }

    public class StepsAddedSignal : ItemsChangedBaseSignal<LDrawStep>
    {
        public StepsAddedSignal(IReadOnlyCollection<LDrawStep> steps): base(steps) { }
    }

    public class StepsRemovedSignal : ItemsChangedBaseSignal<LDrawStep>
    {
        public StepsRemovedSignal(IReadOnlyCollection<LDrawStep> steps): base(steps) { }
    }

    public class StepsReorderedSignal: ItemsChangedBaseSignal<LDrawStep>
    {
        public StepsReorderedSignal(IReadOnlyCollection<LDrawStep> steps) : base(steps) { }
    }
}
