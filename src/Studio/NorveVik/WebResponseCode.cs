namespace Studio.NorveVik
{
	public enum WebResponseCode
	{
		/// <summary>
		/// An error has occurred while parsing the data.
		/// </summary>
		FailureToParse = -10,
	}
}
