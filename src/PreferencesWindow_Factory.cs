/*
 * Zenject placeholder factory that creates PreferencesWindow instances through the container.
 */
using Zenject;

public class PreferencesWindow_Factory : PlaceholderFactory<PreferencesWindow>
{
}
