// Stands in for the Tango SDK's callback data types named by the ITango* interfaces in src.
namespace Tango
{
	/// <summary>
	/// One depth frame, as handed to ITangoDepth.OnTangoDepthAvailable.
	/// </summary>
	public class TangoUnityDepth
	{
	}

	/// <summary>
	/// One point cloud frame, as handed to ITangoPointCloud.OnTangoPointCloudAvailable.
	/// </summary>
	public class TangoPointCloudData
	{
	}

	/// <summary>
	/// A point cloud frame as native memory, passed by reference to the multithreaded callback.
	/// </summary>
	public struct TangoPointCloudIntPtr
	{
	}

	public class TangoXYZij
	{
	}

	public class TangoEvent
	{
	}

	public class TangoPoseData
	{
	}

	public class TangoImageBuffer
	{
	}

	public class TangoUnityImageData
	{
	}

	public class AreaDescription
	{
	}

	public class UxExceptionEvent
	{
	}

	public class Tango3DReconstruction
	{
		public struct GridIndex
		{
		}
	}
}
