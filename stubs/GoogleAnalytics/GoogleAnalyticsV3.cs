// Stands in for the Google Analytics plugin's GoogleAnalyticsV3 component.
using UnityEngine;

/// <summary>
/// Sends nothing: each hit is printed to the console, with the user id once one is set.
/// </summary>
public class GoogleAnalyticsV3 : MonoBehaviour
{
	private string userId;

	/// <summary>
	/// Sets the user id sent with later hits; null clears it.
	/// </summary>
	public void SetUserIDOverride(string userID)
	{
		userId = userID;
	}

	public void LogScreen(AppViewHitBuilder builder)
	{
		Print(builder);
	}

	public void LogEvent(EventHitBuilder builder)
	{
		Print(builder);
	}

	public void LogEvent(string eventCategory, string eventAction, string eventLabel, long value)
	{
		LogEvent(new EventHitBuilder().SetEventCategory(eventCategory).SetEventAction(eventAction).SetEventLabel(eventLabel).SetEventValue(value));
	}

	public void LogTiming(TimingHitBuilder builder)
	{
		Print(builder);
	}

	public void LogTiming(string timingCategory, long timingInterval, string timingName, string timingLabel)
	{
		LogTiming(new TimingHitBuilder().SetTimingCategory(timingCategory).SetTimingInterval(timingInterval).SetTimingName(timingName).SetTimingLabel(timingLabel));
	}

	private void Print(object hit)
	{
		Debug.Log("GA " + hit + (userId != null ? " (user " + userId + ")" : string.Empty));
	}
}
