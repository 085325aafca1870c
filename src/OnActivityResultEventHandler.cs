/*
 * Delegate signature for activity results: request code, result code and the returned Java object.
 */
using UnityEngine;

public delegate void OnActivityResultEventHandler(int requestCode,
                                                  int resultCode,
                                                  AndroidJavaObject data);
