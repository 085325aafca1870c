using UnityEngine;
using Tango;

/// <summary>
/// Interface for objects in a scene that need to update color image texture integration. When TangoCameraColorCorrection.cs is marked
/// as our color correction manager, it will call any subscribing elements that all color camera frames are available via
/// the OnTangoCameraTextureAvailable callback.
/// </summary>
public interface ITangoCameraTexture
{
    /// <summary>
    /// Receives only the camera id; the texture itself is read elsewhere by the subscriber.
    /// </summary>
    void OnTangoCameraTextureAvailable(TangoEnums.TangoCameraId cameraId);
}
