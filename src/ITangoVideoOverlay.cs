using UnityEngine;
using Tango;

/// <summary>
/// Interface for classes that subscribe to Tango image availability events. OnTangoImageAvailableEventHandler gets called from the main thread whenever an image is available.
/// </summary>
public interface ITangoVideoOverlay
{
    /// <summary>
    /// This main-thread variant receives TangoUnityImageData; the multithreaded one gets a
    /// TangoImageBuffer.
    /// </summary>
    void OnTangoImageAvailableEventHandler(TangoEnums.TangoCameraId cameraId, TangoUnityImageData imageBuffer);
}
