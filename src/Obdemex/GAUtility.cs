using Obdemex.General;
using UnityEngine;

namespace Obdemex
{
	/// <summary>
	/// Static front for Google Analytics. Each hit goes to the GoogleAnalyticsV3 object of the
	/// scene; without one the hit is dropped.
	/// </summary>
	public static class GAUtility
	{
		private static GoogleAnalyticsV3 _tracker;

		public static void LogScreen(AppViewHitBuilder builder)
		{
			GoogleAnalyticsV3 tracker = GetTracker();
			if (tracker != null)
			{
				tracker.LogScreen(builder);
			}
		}

		public static void LogEvent(EventHitBuilder builder)
		{
			GoogleAnalyticsV3 tracker = GetTracker();
			if (tracker != null)
			{
				tracker.LogEvent(builder);
			}
		}

		public static void LogTiming(TimingHitBuilder builder)
		{
			GoogleAnalyticsV3 tracker = GetTracker();
			if (tracker != null)
			{
				tracker.LogTiming(builder);
			}
		}

		/// <summary>
		/// Sets the user id sent with later hits. Null clears it.
		/// </summary>
		public static void _SetUserEmail(string email)
		{
			GoogleAnalyticsV3 tracker = GetTracker();
			if (tracker != null)
			{
				tracker.SetUserIDOverride(email);
			}
		}

		/// <summary>
		/// Looked up once and again only after the found object is destroyed.
		/// </summary>
		private static GoogleAnalyticsV3 GetTracker()
		{
			if (_tracker == null)
			{
				_tracker = Object.FindObjectOfType<GoogleAnalyticsV3>();
			}
			if (_tracker == null)
			{
				LogUtility.D("No GoogleAnalyticsV3 in the scene, hit dropped");
			}
			return _tracker;
		}
	}
}
