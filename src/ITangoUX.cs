using UnityEngine;
using Tango;

/// <summary>
/// Interface for classes that listens on Tango UX events. OnUxExceptionEventHandler get called from the main thread whenever a Tango UX event is available.
/// </summary>
public interface ITangoUX
{
	/// <summary>
	/// Main-thread call, so handlers may update scene objects directly.
	/// </summary>
	void OnUxExceptionEventHandler(UxExceptionEvent exceptionEvent);
}
