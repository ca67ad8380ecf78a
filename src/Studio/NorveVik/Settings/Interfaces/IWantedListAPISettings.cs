namespace Studio.NorveVik.Settings.Interfaces
{
	public interface IWantedListAPISettings
	{
		/// <summary>
		/// WantedListAPI - Base URL
		/// </summary>
		string BaseUrl { get; }
		
		/// <summary>
		/// WantedListAPI - Search wanted lists endpoint path
		/// </summary>
		string SearchWantedListsPath { get; }
	}
}
