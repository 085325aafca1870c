using UnityEngine;

/// <summary>
/// Only the camera id is passed; the image is read from the overlay texture updated just before.
/// </summary>
public interface IExperimentalTangoVideoOverlay
{
	/// <summary>
	/// Experimental hook for subscribing to the Tango client-rendered image available callback.
	///
	/// This callback is called on the Unity main thread immediately after the onTangoImageAvailable handler
	/// updating the video overlay texture.
	/// </summary>
	/// param[in] cameraId The camera identifier of the RGB camera the image is available for.
	void OnExperimentalTangoImageAvailable(Tango.TangoEnums.TangoCameraId cameraId);
}
