/*
 * Parameterless delegate type used as the handler signature for pause events.
 */
using UnityEngine;

public delegate void OnPauseEventHandler();
