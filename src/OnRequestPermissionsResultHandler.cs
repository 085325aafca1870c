/*
 * Delegate for permission-request results: the request code, the requested permission names and
 * their grant results.
 */
using UnityEngine;

public delegate void OnRequestPermissionsResultHandler(int requestCode,
                                                       string[] permissions,
                                                       AndroidPermissionGrantResult[] grantResults);
