using UnityEngine;

/// <summary>
/// Every method is parameterless, so implementers keep any gaze state themselves.
/// </summary>
public interface IGvrGazeResponder
{
    // What to do when the user starts looking at us (Eg. begin glowing).
    void OnGazeEnter();

    // What to do when the user stops looking at us (Eg. stop glowing).
    void OnGazeExit();

    // What to do when the user clicks while looking at us.
    void OnGazeTrigger();
}
