/*
 * Zenject placeholder factory that builds a PovExporter from a PovConfig argument.
 */
using Zenject;

public class PovExporter_Factory : PlaceholderFactory<PovConfig, PovExporter>
{
}
