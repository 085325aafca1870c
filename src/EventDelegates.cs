using System;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// These concrete [Serializable] subclasses let Unity save these events and wire them in the
/// Inspector. Each fixes one argument type for listeners.
/// </summary>
[System.Serializable]
public class IntEvent : UnityEvent<int>
{
	public IntEvent()
	{
	}
}

[System.Serializable]
public class FloatEvent : UnityEvent<float>
{
	public FloatEvent()
	{
	}
}

[System.Serializable]
public class GameObjectEvent : UnityEvent<GameObject>
{
	public GameObjectEvent()
	{
	}
}

[System.Serializable]
public class Vector2Event : UnityEvent<Vector2>
{
	public Vector2Event()
	{
	}
}

[System.Serializable]
public class TouchEvent : UnityEvent<Touch>
{
	public TouchEvent()
	{
	}
}

[System.Serializable]
public class AssetMarkerEvent : UnityEvent<AssetMarker>
{
	public AssetMarkerEvent()
	{
	}
}

[System.Serializable]
public class StringEvent : UnityEvent<string>
{
	public StringEvent()
	{
	}
}

[System.Serializable]
public class ColorEvent : UnityEvent<Color>
{
	public ColorEvent()
	{
	}
}

[System.Serializable]
public class MaterialEvent : UnityEvent<Material>
{
	public MaterialEvent()
	{
	}
}

[System.Serializable]
public class BoolEvent : UnityEvent<bool>
{
	public BoolEvent()
	{
	}
}
