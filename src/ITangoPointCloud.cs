using UnityEngine;
using Tango;

/// <summary>
/// Interface for classes to registers for Tango point cloud callback.
/// </summary>
public interface ITangoPointCloud
{
    /// <summary>
    /// This gives user a chance to access TangoBuffer. This callback occurs in a secondary thread.
    /// </summary>
    /// <param name="pointCloud">Tango point cloud.</param>
    void OnTangoPointCloudAvailable(TangoPointCloudData pointCloud);
}
