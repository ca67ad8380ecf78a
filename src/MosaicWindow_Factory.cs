/*
 * Zenject placeholder factory that creates MosaicWindow instances.
 */
using Zenject;

public class MosaicWindow_Factory : PlaceholderFactory<MosaicWindow>
{
    public MosaicWindow_Factory()
    {
    }
}
