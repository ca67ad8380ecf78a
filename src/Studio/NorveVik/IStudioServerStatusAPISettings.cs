/*
 * Read-only settings for a base URL, a secondary base URL and a delay in seconds.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace Studio.NorveVik
{
	public interface IStudioServerStatusAPISettings
	{
		string BaseUrl { get; }
		string SecondaryBaseUrl { get; }
		int OnlineDelayCheckSeconds { get; }
	}
}
