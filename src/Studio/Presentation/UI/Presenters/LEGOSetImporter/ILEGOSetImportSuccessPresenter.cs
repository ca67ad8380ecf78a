/*
 * Has no members; the factory builds it from a single string argument.
 */
using Zenject;

namespace Studio.Presentation.UI.Presenters.LEGOSetImporter
{
	public interface ILEGOSetImportSuccessPresenter
	{
		public class Factory : PlaceholderFactory<string, ILEGOSetImportSuccessPresenter> { }
	}
}
