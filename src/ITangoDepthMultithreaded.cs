using UnityEngine;
using Tango;

/// <summary>
/// Interface for classes which register for Tango Depth Events. OnTangoDepthMultithreadedAvailable get called from a
/// different thread than the main thead whenever Tango Depth events are available.
/// </summary>
public interface ITangoDepthMultithreaded
{
	/// <summary>
	/// Called off the main thread, so handlers must not use the Unity API directly.
	/// </summary>
	void OnTangoDepthMultithreadedAvailable(TangoXYZij tangoDepth);
}
