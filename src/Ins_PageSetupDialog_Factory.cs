/*
 * Zenject factory type that creates Ins_PageSetupDialog instances.
 */
using Zenject;

public class Ins_PageSetupDialog_Factory : PlaceholderFactory<Ins_PageSetupDialog>
{

}
