/*
 * Callback contract that receives a camera id and a TangoImageBuffer for each available image.
 */
using UnityEngine;
using Tango;

public interface ITangoVideoOverlayMultithreaded
{
    void OnTangoImageMultithreadedAvailable(TangoEnums.TangoCameraId cameraId, TangoImageBuffer imageBuffer);
}
