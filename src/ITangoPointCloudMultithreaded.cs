/*
 * Callback contract that receives each available point cloud by reference as a
 * TangoPointCloudIntPtr.
 */
using UnityEngine;
using Tango;

public interface ITangoPointCloudMultithreaded
{
    void OnTangoPointCloudMultithreadedAvailable(ref TangoPointCloudIntPtr pointCloud);
}
