/*
 * Opens a path. By default the file is not set as modified and is added to the recent models.
 */
namespace Studio.Presentation.UI.Presenters.HomeScreen
{
	public interface IHomeScreenFileOpener
	{
		void OpenFile(string path, bool setToModified = false, string defaultFilePath = null, bool addToRecentlyOpenedModels = true);
	}
}
