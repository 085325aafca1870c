// Stand-in for the maker's plugin class com.cydafen.androidutils.capture.GLCaptureOverlay: the video watermark's settings.
namespace AndroidDevice
{
	[UnityEngine.JavaClass("com.cydafen.androidutils.capture.GLCaptureOverlay")]
	public static class GLCaptureOverlay
	{
		public static int textureID;

		public static float scale;

		public static float width;

		public static float height;
	}
}
