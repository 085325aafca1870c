/*
 * Parameterless delegate type used as the handler signature for resume events.
 */
using UnityEngine;

public delegate void OnResumeEventHandler();
