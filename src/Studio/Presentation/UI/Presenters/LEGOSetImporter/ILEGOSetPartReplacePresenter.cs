/*
 * Built from a part list and a string list. It raises Submitted with a string-keyed replacement
 * map of the same type ImportSetAsync takes, or raises Cancelled.
 */
using System;
using System.Collections.Generic;
using Studio.DataModel.BackendData;
using Zenject;

namespace Studio.Presentation.UI.Presenters.LEGOSetImporter
{
	public interface ILEGOSetPartReplacePresenter
	{
		event Action<Dictionary<string, LEGOSetPartInfo>> Submitted;
		event Action Cancelled;

		public class Factory : PlaceholderFactory<IReadOnlyList<LEGOSetPartInfo>, IReadOnlyList<string>, ILEGOSetPartReplacePresenter> { }
	}
}
