/*
 * Declares ten Serializable subclasses of UnityEvent, one per argument type, so fields of these
 * types can be shown and saved in the Inspector and wired to listeners there. Toast, for instance,
 * exposes StringEvent fields.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

[System.Serializable]
public class IntEvent : UnityEvent<int>
{
}

[System.Serializable]
public class FloatEvent : UnityEvent<float>
{
}

[System.Serializable]
public class GameObjectEvent : UnityEvent<GameObject>
{
}

[System.Serializable]
public class Vector2Event : UnityEvent<Vector2>
{
}

/// <summary>
/// Touch is a struct, so listeners receive a copy of the touch data.
/// </summary>
[System.Serializable]
public class TouchEvent : UnityEvent<Touch>
{
}

[System.Serializable]
public class AssetMarkerEvent : UnityEvent<AssetMarker>
{
}

[System.Serializable]
public class StringEvent : UnityEvent<string>
{
}

[System.Serializable]
public class ColorEvent : UnityEvent<Color>
{
}

[System.Serializable]
public class MaterialEvent : UnityEvent<Material>
{
}

[System.Serializable]
public class BoolEvent : UnityEvent<bool>
{
}
