// Stands in for the Tango SDK's TangoEnums.
namespace Tango
{
	public class TangoEnums
	{
		public enum TangoCameraId
		{
			TANGO_CAMERA_COLOR = 0,
		}

		public enum TangoDepthCameraRate
		{
			DISABLED,
			MAXIMUM,
		}
	}
}
