/*
 * Declares copy, cut and paste, with events around pasting and an emptiness check.
 */
using System;

namespace Script.Supports
{
	public interface ICopyNPasteService
	{
		static ICopyNPasteService Instance { get; protected set; }

		event Action OnPasted;

		event Action OnPreparePasted;

		bool IsEmpty { get; }

		void Copy();

		void Cut();

		bool Paste();
	}
}
