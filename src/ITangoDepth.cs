using UnityEngine;
using Tango;

/// <summary>
/// Interface for classes which register for Tango Depth Events. OnTangoDepthAvailable gets called from the main
/// thread whenever Tango Depth events are available.
/// </summary>
public interface ITangoDepth
{
	/// <summary>
	/// Being on the main thread, handlers may touch Unity objects directly.
	/// </summary>
	void OnTangoDepthAvailable(TangoUnityDepth tangoDepth);
}
