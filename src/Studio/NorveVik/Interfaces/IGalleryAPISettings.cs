/*
 * Read-only settings for a base URL and four path strings used by gallery calls.
 */
namespace Studio.NorveVik.Interfaces
{
	public interface IGalleryAPISettings
	{
		string BaseUrl { get; }
		string GetModelsPath { get; }
		string GetServerTickPath { get; }
		string DownloadFilePath { get; }
		string LikedModelsPath { get; }
	}
}
