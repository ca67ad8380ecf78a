namespace Studio.NorveVik.Settings.Interfaces
{
	public interface IRecommendationAPISettings
	{
		/// <summary>
		/// RecommendationAPI - Json URL
		/// </summary>
		string RecommendedItemsURL { get; }
	}
}
