/*
 * Parameterless delegate type used as the handler signature for display-change events.
 */
using UnityEngine;

public delegate void OnDisplayChangedEventHandler();
