/*
 * Zenject placeholder factory whose Create produces a ReferenceImageView for the root.
 */
using Zenject;

namespace Studio.Presentation.World
{
    public class ReferenceImageView_Factory : PlaceholderFactory<ReferenceImageView>
    {
    }
}
