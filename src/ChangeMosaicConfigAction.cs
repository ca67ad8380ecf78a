/*
 * Undo step that stores a mosaic configuration as a serialized string before and after a change.
 * Undo and redo rebuild the target from the matching string with InitByString and then raise a
 * change notification.
 */
using UnityEngine;

public class ChangeMosaicConfigAction : UndoAction {
	private string m_oldConfigString;

	private string m_newConfigString;

	private MosaicConfig m_targetConfig;

	public ChangeMosaicConfigAction()
	{
	}

	public ChangeMosaicConfigAction(MosaicConfig targetConfig, string oldConfigString, string newConfigString)
	{
		m_targetConfig = targetConfig;
		m_oldConfigString = oldConfigString;
		m_newConfigString = newConfigString;
	}

	public override void undo()
	{
		m_targetConfig.InitByString(m_oldConfigString);
		// Notified after every re-initialization so listeners see the restored state.
		m_targetConfig.NotifyChanged(true, null);
	}

	public override void redo()
	{
		m_targetConfig.InitByString(m_newConfigString);
		m_targetConfig.NotifyChanged(true, null);
	}
}
