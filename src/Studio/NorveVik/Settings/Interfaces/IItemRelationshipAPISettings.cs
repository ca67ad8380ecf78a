namespace Studio.NorveVik.Settings.Interfaces
{
	public interface IItemRelationshipAPISettings
	{
		/// <summary>
		/// ItemRelationshipAPI - Json URL
		/// </summary>
		string ItemRelationshipsURL { get; }
	}
}
