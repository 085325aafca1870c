using UnityEngine;
using Tango;

/// <summary>
/// Interface for class to subscribe to Tango pose callback.
/// </summary>
public interface ITangoPose
{
    /// <summary>
    /// Receives each pose as TangoPoseData, its only input.
    /// </summary>
    void OnTangoPoseAvailable(TangoPoseData poseData);
}
