// Stand-in for the app's Java class com.cydafen.tango.player.MainActivity$ShareTargetReceiver: the share target last chosen.
namespace AndroidDevice
{
	[UnityEngine.JavaClass("com.cydafen.tango.player.MainActivity$ShareTargetReceiver")]
	public static class ShareTargetReceiver
	{
		public static string lastShareTarget;
	}
}
