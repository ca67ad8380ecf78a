/*
 * Answers connectivity modifier-key queries from the Shift, Command and Ctrl flags of
 * KeyboardShortCutManager.
 */
using Studio.Connectivity;

namespace Script.Supports
{
	public class KeyboardInputService : IConnectivityInput
	{
		public bool IsShiftPressed()
		{
			return KeyboardShortCutManager.IsShift;
		}

		public bool IsCmdPressed()
		{
			return KeyboardShortCutManager.IsCommand;
		}

		public bool IsCtrlPressed()
		{
			return KeyboardShortCutManager.IsCtrl;
		}
	}
}
