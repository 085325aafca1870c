// Stand-in for Unity's Java player class com.unity3d.player.UnityPlayer: it holds the running activity.
namespace AndroidDevice
{
	[UnityEngine.JavaClass("com.unity3d.player.UnityPlayer")]
	public static class UnityPlayer
	{
		/// <summary>The app's one activity.</summary>
		public static readonly Activity currentActivity = new Activity();
	}
}
