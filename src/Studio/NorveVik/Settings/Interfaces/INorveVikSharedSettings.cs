namespace Studio.NorveVik.Settings.Interfaces
{
	public interface INorveVikSharedSettings
	{
		/// <summary>
		/// The web services app token.
		/// </summary>
		string AppToken { get; }
	}
}
