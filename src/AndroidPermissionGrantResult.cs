/*
 * Enum of permission grant outcomes matching Android's codes, granted 0 and denied -1.
 */
using UnityEngine;

public enum AndroidPermissionGrantResult
{
    GRANTED = 0,
    DENIED = -1,
}
